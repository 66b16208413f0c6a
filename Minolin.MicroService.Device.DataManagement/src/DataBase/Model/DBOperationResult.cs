namespace Minolin.MicroService.Device.DataManagement.DataBase.Model;

/// <summary>
/// Result codes of the storage operations, compared with <see cref="DBResult{T}.Result"/>.
/// </summary>
public static class DBOperationResult
{
    /// <summary>
    /// The operation completed successfully.
    /// </summary>
    public const int Successfull = 0;
}
