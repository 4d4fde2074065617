/*
 * Two immutable result records for handler responses: a generic one whose Value has type T and a
 * non-generic one whose Value is an object. Instances can be made only through the static Success
 * and Failure factories, because the constructors are private and every property has a private
 * init.
 */
namespace LANBERO.Application.Common;
//Use for Handlers Responses

public record Result2<T>
{
    public bool IsSuccess { get; private init; }
    public T? Value { get; private init; }
    public string? ErrorMessage { get; private init; }

    private Result2() { }

    public static Result2<T> Success(T value) => new() { IsSuccess = true, Value = value };

    public static Result2<T> Failure(string errorMessage) => new() { IsSuccess = false, ErrorMessage = errorMessage };
    /// <summary>
    /// This Failure overload keeps a Value next to the error, so a failed result does not always
    /// have a null Value.
    /// </summary>
    public static Result2<T> Failure(string errorMessage, T value) => new() { IsSuccess = false, ErrorMessage = errorMessage, Value = value };
}

public record Result2
{
    public bool IsSuccess { get; private init; }
    public object? Value { get; private init; }
    public string? ErrorMessage { get; private init; }

    private Result2() { }

    public static Result2 Success(object value) => new() { IsSuccess = true, Value = value };

    public static Result2 Failure(string errorMessage) => new() { IsSuccess = false, ErrorMessage = errorMessage };
    public static Result2 Failure(string errorMessage, object value) => new() { IsSuccess = false, ErrorMessage = errorMessage, Value = value };
}
