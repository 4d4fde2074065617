namespace LANBERO.Domain.ValueObjects;

/// <summary>
/// Outcome of an operation; a failure may carry a value, as the unit of work's duplicate-key code.
/// </summary>
public record Result<T>
{
    public bool IsSuccess { get; init; }
    public T? Value { get; init; }
    public string? ErrorMessage { get; init; }

    public static Result<T> Success(T value) => new() { IsSuccess = true, Value = value };

    public static Result<T> Failure(string errorMessage, T value) => new() { IsSuccess = false, ErrorMessage = errorMessage, Value = value };
}

/// <summary>
/// Untyped variant; value types are boxed.
/// </summary>
public record Result
{
    public bool IsSuccess { get; init; }
    public object? Value { get; init; }

    public static Result Success(object value) => new() { IsSuccess = true, Value = value };
}
