namespace Minolin.MicroService.Device.DataManagement;

/// <summary>
/// Represents the outcome of an operation as a result code.
/// </summary>
/// <remarks>Use the Result property to determine the success or failure of an operation. The meaning of the
/// result code may vary depending on the context in which IResult is used.</remarks>
public interface IResult
{
    /// <summary>
    /// Gets or sets the result code returned by the operation.
    /// </summary>
    int Result { get; set; }
}
