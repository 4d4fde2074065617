/*
 * Exception that carries an AccoutActivationStatus value, read back through its property by
 * whoever catches it.
 */
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Common.Exceptions;
public class AccountAccessException : Exception
{
    public AccountAccessException(AccoutActivationStatus accoutActivationStatus)
    {
        AccoutActivationStatus = accoutActivationStatus;
    }

    public AccoutActivationStatus AccoutActivationStatus { get; }
}
