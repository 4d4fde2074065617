namespace LANBERO.Shared.Enums;

/// <summary>
/// Stored as int; the claim SQL takes Ready (1) rows and sets them to Processing (2).
/// </summary>
public enum EventStatus
{
    Ready = 1,
    Processing = 2,
    Completed = 3,
    Success = 4
}
