/*
 * Exception that carries validation errors as a map from property name to messages; the failures
 * constructor groups FluentValidation results into that map.
 */
using FluentValidation.Results;

namespace LANBERO.Application.Common.Exceptions;

public class ValidationException : Exception
{
    public ValidationException()
        : base("One or more validation failures have occurred.")
    {
        Errors = new Dictionary<string, string[]>();
    }

    public ValidationException(string message)
        : base(message)
    {
        Errors = new Dictionary<string, string[]>();
    }

    // Non-Generic
    public ValidationException(IEnumerable<ValidationFailure> failures)
        : this()
    {
        // For example, two failures on Name and one on Email give {Name: [m1, m2], Email: [m3]},
        // with messages kept in input order within each property.
        Errors = failures
            .GroupBy(e => e.PropertyName, e => e.ErrorMessage)
            .ToDictionary(failureGroup => failureGroup.Key, failureGroup => failureGroup.ToArray());
    }

    public IDictionary<string, string[]> Errors { get; }
}
