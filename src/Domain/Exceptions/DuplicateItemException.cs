namespace LANBERO.Domain.Exceptions;

/// <summary>
/// Raised when a save fails on a duplicate key.
/// </summary>
public class DuplicateItemException : Exception
{
    public DuplicateItemException(string message) : base(message)
    {
    }
}
