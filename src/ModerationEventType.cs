/// <summary>
/// Moderation status events with explicit values; the numbering skips 5.
/// </summary>
public enum ModerationEventType
{
    NotEnabled = 0,
    VerifyPassword = 1,
    InvalidPassword = 2,
    ModExists = 3,
    ValidLogin = 4,
    ApprovalSubmitted = 6,
    InputTimeExpired = 7,
    ModeratorKicked = InvalidPassword,
    AlreadyHasModerator = ModExists,
    ModeratorApproved = ValidLogin,
}
