/*
 * Declares error logging calls taking a message, an exception and optional detail.
 */
namespace Weldator.Core;

public interface IError
{
    void AddLog(string value, Exception exception);
    void AddLog(string value, Exception exception, object Detail);
   
}
