// Stand-in for the missing Kick_Events backend API: event registrations and attendance confirmation.
using KickEventsApi.Data;
using KickEventsDataTier.DTO;
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

[Route("EventRegistration")]
public class EventRegistrationController : ApiControllerBase
{
    private IQueryable<EventRegistration> Registrations => Db.EventRegistrations
        .Include(r => r.Account)
        .Include(r => r.Event).ThenInclude(e => e.GameAccountType);

    private bool IsManager =>
        User.IsInRole(nameof(AccountPermissionRolesEnum.Admin)) || User.IsInRole(nameof(AccountPermissionRolesEnum.Scorekeeper));

    /// <summary>
    /// Registers an account for an event: once per account and event, and for a team event only
    /// when the account owns or has joined a team for it.
    /// </summary>
    [Authorize]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] EventRegistration sent)
    {
        if (sent?.Event == null || sent.Account == null)
            return BadRequest("A registration needs an event and an account.");
        if (sent.Account.Id != CurrentAccountId && !User.IsInRole(nameof(AccountPermissionRolesEnum.Admin)))
            return Forbid();
        var evt = await Db.Events.Include(e => e.EventType).FirstOrDefaultAsync(e => e.Id == sent.Event.Id);
        var account = await Db.Accounts.FindAsync(sent.Account.Id);
        if (evt == null || account == null)
            return NotFound("Event or account not found.");
        if (await Db.EventRegistrations.AnyAsync(r => r.Event.Id == evt.Id && r.Account.Id == account.Id))
            return BadRequest("You have already registered for this event.");
        if (evt.EventType != null && evt.EventType.AllowTeams && !await HasTeamAsync(evt.Id, account.Id))
            return BadRequest("You must be part of a team to register for this event.");
        var registration = new EventRegistration
        {
            Id = Guid.NewGuid(),
            Event = evt,
            Account = account,
            RegistrationDateTime = sent.RegistrationDateTime == default ? DateTime.Now : sent.RegistrationDateTime
        };
        Db.EventRegistrations.Add(registration);
        await Db.SaveChangesAsync();
        await Hub.ClearCachePath("eventregistration", account.Id);
        return Ok();
    }

    [Authorize]
    [HttpDelete("{registrationId:guid}")]
    public async Task<IActionResult> Delete(Guid registrationId)
    {
        var registration = await Registrations.FirstOrDefaultAsync(r => r.Id == registrationId);
        if (registration == null)
            return NotFound("Registration not found.");
        if (registration.Account?.Id != CurrentAccountId && !IsManager)
            return Forbid();
        Db.EventRegistrations.Remove(registration);
        await Db.SaveChangesAsync();
        await Hub.ClearCachePath("eventregistration", registration.Account?.Id);
        return Ok();
    }

    /// <summary>
    /// The registrant confirms attendance (a manager may do it for them). A confirmed registrant
    /// is approved to compete, which puts their stream on the watch party.
    /// </summary>
    [Authorize]
    [HttpPost("{registrationId:guid}/confirm")]
    public Task<IActionResult> Confirm(Guid registrationId) => SetConfirmed(registrationId, true);

    [Authorize]
    [HttpPost("{registrationId:guid}/unconfirm")]
    public Task<IActionResult> Unconfirm(Guid registrationId) => SetConfirmed(registrationId, false);

    private async Task<IActionResult> SetConfirmed(Guid registrationId, bool confirmed)
    {
        var registration = await Registrations.FirstOrDefaultAsync(r => r.Id == registrationId);
        if (registration == null)
            return NotFound("Registration not found.");
        if (registration.Account?.Id != CurrentAccountId && !IsManager)
            return Forbid();
        var entry = Db.Entry(registration);
        entry.Property<bool>(Shadow.IsConfirmed).CurrentValue = confirmed;
        entry.Property<DateTime?>(Shadow.UserConfirmationDateTime).CurrentValue = confirmed ? DateTime.Now : null;
        registration.IsApproved = confirmed;
        await Db.SaveChangesAsync();
        await Hub.ClearCachePath("eventregistration", registration.Account?.Id);
        return Ok();
    }

    [HttpGet("event/{eventId:guid}")]
    public async Task<List<EventRegistrationDTO>> ForEvent(Guid eventId) =>
        await ToDtosAsync(Registrations.Where(r => r.Event.Id == eventId).OrderBy(r => r.RegistrationDateTime));

    [HttpGet("EventWithAccount/{eventId:guid}")]
    public async Task<List<EventRegistration>> ForEventWithAccount(Guid eventId) =>
        await Registrations.Where(r => r.Event.Id == eventId).OrderBy(r => r.RegistrationDateTime).ToListAsync();

    /// <summary>The account's registration for the event, or an empty body when there is none.</summary>
    [HttpGet("Account/{accountId:guid}/Event/{eventId:guid}")]
    public async Task<IActionResult> ForAccountAndEvent(Guid accountId, Guid eventId)
    {
        var found = await ToDtosAsync(Registrations.Where(r => r.Account.Id == accountId && r.Event.Id == eventId));
        return found.Count == 0 ? Ok() : Ok(found[0]);
    }

    [HttpGet("Account/{accountId:guid}/upcoming")]
    public async Task<List<EventRegistrationDTO>> UpcomingForAccount(Guid accountId) =>
        await ToDtosAsync(Registrations.Where(r => r.Account.Id == accountId && !r.Event.EventCompleted && r.Event.StartDateTime >= DateTime.Today)
            .OrderBy(r => r.Event.StartDateTime));

    /// <summary>The account owns, or has accepted a place on, a team for the event.</summary>
    private Task<bool> HasTeamAsync(Guid eventId, Guid accountId) =>
        Db.Teams.AnyAsync(t => t.Event.Id == eventId
            && (t.TeamOwner.Id == accountId || t.Members.Any(m => m.AccountId == accountId && m.AcceptedInvite)));

    /// <summary>Flattens registrations; the gamer tag is the account's name for the event's game account type.</summary>
    private async Task<List<EventRegistrationDTO>> ToDtosAsync(IQueryable<EventRegistration> query)
    {
        var rows = await query.Select(r => new
        {
            Registration = r,
            IsConfirmed = EF.Property<bool>(r, Shadow.IsConfirmed),
            ConfirmedAt = EF.Property<DateTime?>(r, Shadow.UserConfirmationDateTime),
            GamerTag = Db.UserGameAccounts
                .Where(g => g.Account.Id == r.Account.Id && r.Event.GameAccountType != null && g.GameAccountType.Id == r.Event.GameAccountType.Id)
                .Select(g => g.GameAccountName).FirstOrDefault()
        }).ToListAsync();
        return rows.Select(x => new EventRegistrationDTO
        {
            Id = x.Registration.Id,
            EventId = x.Registration.Event.Id,
            EventName = x.Registration.Event.Name,
            EventStartDateTime = x.Registration.Event.StartDateTime,
            AccountId = x.Registration.Account.Id,
            PlatformUsername = x.Registration.Account.PlatformUsername,
            StreamingPlatform = x.Registration.Account.StreamingPlatform,
            ProfilePicURL = x.Registration.Account.ProfilePicURL,
            GamerTag = x.GamerTag,
            IsConfirmed = x.IsConfirmed,
            UserConfirmationDateTime = x.ConfirmedAt
        }).ToList();
    }
}
