/*
 * Declares information logging calls taking a message and optional detail.
 */
namespace Weldator.Core;

public interface IInformation
{
    void AddLog(string value);
    void AddLog(string value, object Detail);
}
