/*
 * Adapts a typed comparison of M values to IEqualityComparer<object>: the object overloads check
 * both arguments are M and forward to abstract typed Equals and GetHashCode that subclasses
 * supply.
 */
using System.Diagnostics.CodeAnalysis;

namespace LANBERO.Application.Common.Specifications;

public abstract class BaseEqualityClass<M> : IEqualityComparer<object>
{
    public bool Equals(object? x, object? y)
    {
        if (x is M xObj && y is M yObj)
        {
            return Equals(xObj, yObj);
        }

        // A null or non-M argument throws here rather than returning false.
        throw new ArgumentException("Both values must be of the compared type.");
    }

    public int GetHashCode([DisallowNull] object obj)
    {
        if (obj is M xObj)
        {
            return GetHashCode(xObj);
        }

        throw new ArgumentException("Value must be of the compared type.", nameof(obj));
    }
    protected abstract bool Equals(M x, M y);

    protected abstract int GetHashCode(M obj);

}
