namespace LANBERO.Shared.Enums;

/// <summary>
/// Activation state of an account, as AccountAccessException reports it.
/// </summary>
public enum AccoutActivationStatus
{
}
