namespace Minolin.MicroService.Device.DataManagement;

/// <summary>
/// Specifies the result code for an operation, indicating success or a specific error condition.
/// </summary>
public enum Error
{
    /// <summary>
    /// The operation completed successfully.
    /// </summary>
    Success = 0,
    /// <summary>
    /// Specifies that the path is empty.
    /// </summary>
    PathIsEmpty
}
