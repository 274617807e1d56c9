namespace KickEventsDataTier.DTO;

/// <summary>
/// Who a <see cref="NewNotification"/> goes to.
/// </summary>
public enum NewNotificationToType
{
    /// <summary>One account (ToId = account id).</summary>
    User = 0,

    /// <summary>The members of a team (ToId = team id).</summary>
    Team = 1,

    /// <summary>Every account.</summary>
    All = 2,

    /// <summary>Everyone registered for an event (ToId = event id).</summary>
    EventRegistrant = 3
}
