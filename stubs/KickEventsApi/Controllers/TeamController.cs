// Stand-in for the missing Kick_Events backend API: teams and their members.
using KickEventsDataTier.Enum;
using KickEventsDataTier.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;

namespace KickEventsApi.Controllers;

/// <summary>
/// A team belongs to one event and one owner (its captain). Members are invited (AcceptedInvite
/// false) and join when they accept. "joined" = accepted member, "invited" = not yet accepted,
/// "owned" = the caller is the TeamOwner, "upcoming" = the event is not completed and starts today
/// or later, soonest first. The owner or a manager (Admin, Scorekeeper, Caster, Gamemaster) changes a team.
/// </summary>
[Route("Team")]
public class TeamController : ApiControllerBase
{
    private const string AlreadyOnATeam = "The person you are trying to add is already a member of a team for this event.";

    private IQueryable<Team> Teams => Db.Teams.AsSplitQuery()
        .Include(t => t.Event).ThenInclude(e => e.EventType).ThenInclude(t => t.Game)
        .Include(t => t.Event).ThenInclude(e => e.GameAccountType)
        .Include(t => t.TeamOwner)
        .Include(t => t.Members).ThenInclude(m => m.Account);

    private static IQueryable<Team> Upcoming(IQueryable<Team> teams)
    {
        var today = DateTime.Today;
        return teams.Where(t => t.Event != null && !t.Event.EventCompleted && t.Event.StartDateTime >= today).OrderBy(t => t.Event!.StartDateTime);
    }

    private IQueryable<Team> Joined(Guid accountId) =>
        Teams.Where(t => t.Members.Any(m => m.AccountId == accountId && m.AcceptedInvite));

    /// <summary>A 200 reply whose body is JSON null, for callers that test the result for null.</summary>
    private ContentResult JsonNull() => Content("null", "application/json");

    private ObjectResult Refused(string message) => StatusCode(StatusCodes.Status403Forbidden, message);

    private bool MayChange(Team team) => team.TeamOwner?.Id == CurrentAccountId || IsStaff;

    private Task<bool> OnAnotherTeamAsync(Guid accountId, Team team) =>
        Db.TeamMembers.AnyAsync(m => m.AccountId == accountId && m.AcceptedInvite && m.TeamId != team.Id
            && Db.Teams.Any(t => t.Id == m.TeamId && t.Event.Id == team.Event.Id));

    [Authorize(Roles = "Admin,Caster,Gamemaster")]
    [HttpGet]
    public async Task<List<Team>> All() => await Teams.ToListAsync();

    [Authorize(Roles = "Admin,Scorekeeper")]
    [HttpGet("allevents")]
    public async Task<List<Team>> AllEvents() => await Teams.ToListAsync();

    [Authorize(Roles = StaffRoles)]
    [HttpGet("upcomingevents")]
    public async Task<List<Team>> UpcomingEvents() => await Upcoming(Teams).ToListAsync();

    [Authorize]
    [HttpGet("joined")]
    public async Task<List<Team>> JoinedByMe() => await Joined(CurrentAccountId).ToListAsync();

    [Authorize]
    [HttpGet("joined/{accountId:guid}")]
    public async Task<List<Team>> JoinedBy(Guid accountId) => await Joined(accountId).ToListAsync();

    [Authorize]
    [HttpGet("joined/{accountId:guid}/event/{eventId:guid}")]
    public async Task<IActionResult> JoinedForEvent(Guid accountId, Guid eventId)
    {
        var team = await Joined(accountId).FirstOrDefaultAsync(t => t.Event.Id == eventId);
        return team == null ? JsonNull() : Ok(team);
    }

    [Authorize]
    [HttpGet("invited")]
    public async Task<List<Team>> Invited() =>
        await Teams.Where(t => t.Members.Any(m => m.AccountId == CurrentAccountId && !m.AcceptedInvite)).ToListAsync();

    [Authorize]
    [HttpGet("owned")]
    public async Task<List<Team>> Owned() => await Teams.Where(t => t.TeamOwner.Id == CurrentAccountId).ToListAsync();

    [Authorize]
    [HttpGet("owned/upcomingevent")]
    public async Task<List<Team>> OwnedUpcoming() =>
        await Upcoming(Teams.Where(t => t.TeamOwner.Id == CurrentAccountId)).ToListAsync();

    [HttpGet("event/{eventId:guid}")]
    public async Task<List<Team>> ForEvent(Guid eventId) =>
        await Teams.Where(t => t.Event.Id == eventId).OrderBy(t => t.CreatedDateTime).ToListAsync();

    /// <summary>Teams with at least the event type's minimum of accepted players (captain and normal members).</summary>
    [HttpGet("event/{eventId:guid}/qualified")]
    public async Task<List<Team>> Qualified(Guid eventId) =>
        await Teams.Where(t => t.Event.Id == eventId && t.Members.Count(m => m.AcceptedInvite
                && (m.TeamMemberType == TeamMemberTypeEnum.Captain || m.TeamMemberType == TeamMemberTypeEnum.Normal))
            >= (t.Event.EventType == null ? 0 : t.Event.EventType.MinNumberOfPlayersPerTeam))
            .OrderBy(t => t.CreatedDateTime).ToListAsync();

    /// <summary>Teams whose name starts with the text, ignoring case.</summary>
    [Authorize]
    [HttpGet("TeamFilter/{filter}")]
    public async Task<List<Team>> Filter(string filter) =>
        await Db.Teams.Where(t => t.Name.ToLower().StartsWith(filter.ToLower())).OrderBy(t => t.Name).ToListAsync();

    [HttpGet("{teamId:guid}")]
    public async Task<IActionResult> Get(Guid teamId)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        return team == null ? JsonNull() : Ok(team);
    }

    [HttpGet("{teamId:guid}/members/active")]
    public async Task<List<TeamMember>> ActiveMembers(Guid teamId) =>
        await Db.TeamMembers.Include(m => m.Account).Where(m => m.TeamId == teamId && m.AcceptedInvite).ToListAsync();

    [HttpGet("{teamId:guid}/members/all")]
    public async Task<List<TeamMember>> AllMembers(Guid teamId) =>
        await Db.TeamMembers.Include(m => m.Account).Where(m => m.TeamId == teamId).ToListAsync();

    /// <summary>
    /// Creates a team for an event. The owner (the caller unless a manager names another) joins
    /// it as its accepted captain and is registered for the event.
    /// </summary>
    [Authorize]
    [HttpPost]
    public async Task<IActionResult> Post([FromBody] Team team)
    {
        if (string.IsNullOrWhiteSpace(team?.Name))
            return BadRequest("The team needs a name.");
        var evt = team.Event == null ? null : await Db.Events.FindAsync(team.Event.Id);
        if (evt == null)
            return BadRequest("Choose the event the team plays in.");
        var ownerId = team.TeamOwner == null || team.TeamOwner.Id == Guid.Empty ? CurrentAccountId : team.TeamOwner.Id;
        if (ownerId != CurrentAccountId && !IsStaff)
            return Refused("Only a manager may create a team for another account.");
        var owner = await Db.Accounts.FindAsync(ownerId);
        if (owner == null)
            return BadRequest("The team owner's account was not found.");

        var saved = new Team
        {
            Id = Guid.NewGuid(), Name = team.Name, Description = team.Description, TeamLogoURL = team.TeamLogoURL,
            CreatedDateTime = DateTime.Now, Event = evt, TeamOwner = owner
        };
        saved.Members.Add(new TeamMember { Id = Guid.NewGuid(), AccountId = owner.Id, TeamMemberType = TeamMemberTypeEnum.Captain, AcceptedInvite = true });
        Db.Teams.Add(saved);
        // The register page posts no registration after creating the team: record the owner's here.
        var registered = await Db.EventRegistrations.AnyAsync(r => r.Event.Id == evt.Id && r.Account.Id == owner.Id);
        if (!registered)
            Db.EventRegistrations.Add(new EventRegistration { Id = Guid.NewGuid(), Event = evt, Account = owner, RegistrationDateTime = DateTime.Now });
        await Db.SaveChangesAsync();
        if (!registered)
            await Hub.ClearCachePath("eventregistration", owner.Id);
        return Ok(saved);
    }

    /// <summary>
    /// Saves name, description, logo and event. A new TeamOwner becomes the accepted captain and the
    /// old captain a normal member.
    /// </summary>
    [Authorize]
    [HttpPatch]
    public async Task<IActionResult> Patch([FromBody] Team changed)
    {
        var team = changed == null ? null : await Teams.FirstOrDefaultAsync(t => t.Id == changed.Id);
        if (team == null)
            return NotFound("Team not found.");
        if (!MayChange(team))
            return Refused("Only the team's owner or a manager may change the team.");
        if (string.IsNullOrWhiteSpace(changed.Name))
            return BadRequest("The team needs a name.");

        team.Name = changed.Name;
        team.Description = changed.Description;
        team.TeamLogoURL = changed.TeamLogoURL;
        if (changed.Event != null && changed.Event.Id != Guid.Empty && changed.Event.Id != team.Event?.Id)
            team.Event = await Db.Events.FindAsync(changed.Event.Id) ?? team.Event;

        var newOwnerId = changed.TeamOwner?.Id ?? Guid.Empty;
        if (newOwnerId != Guid.Empty && newOwnerId != team.TeamOwner?.Id)
        {
            var newOwner = await Db.Accounts.FindAsync(newOwnerId);
            if (newOwner == null)
                return BadRequest("The new owner's account was not found.");
            foreach (var captain in team.Members.Where(m => m.TeamMemberType == TeamMemberTypeEnum.Captain))
                captain.TeamMemberType = TeamMemberTypeEnum.Normal;
            var member = team.Members.FirstOrDefault(m => m.AccountId == newOwnerId);
            if (member == null)
                Db.TeamMembers.Add(member = new TeamMember { Id = Guid.NewGuid(), TeamId = team.Id, AccountId = newOwnerId });
            member.AcceptedInvite = true;
            member.TeamMemberType = TeamMemberTypeEnum.Captain;
            team.TeamOwner = newOwner;
        }
        await Db.SaveChangesAsync();
        return Ok();
    }

    [Authorize]
    [HttpDelete("{teamId:guid}")]
    public async Task<IActionResult> Delete(Guid teamId)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        if (!MayChange(team))
            return Refused("Only the team's owner or a manager may delete the team.");
        Db.OpenTeams.RemoveRange(Db.OpenTeams.Where(o => o.Team.Id == teamId));
        Db.Teams.Remove(team);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>Invites an account: it joins once it accepts. Refused when it is already on this team or on another team of the event.</summary>
    [Authorize]
    [HttpPost("{teamId:guid}/members")]
    public async Task<IActionResult> Invite(Guid teamId, [FromBody] TeamMember invite)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        if (!MayChange(team))
            return Refused("Only the team's owner or a manager may invite members.");
        if (invite == null || !await Db.Accounts.AnyAsync(a => a.Id == invite.AccountId))
            return BadRequest("Account not found.");
        if (team.Members.Any(m => m.AccountId == invite.AccountId))
            return BadRequest("This account is already on or invited to this team.");
        if (await OnAnotherTeamAsync(invite.AccountId, team))
            return BadRequest(AlreadyOnATeam);

        Db.TeamMembers.Add(new TeamMember { Id = Guid.NewGuid(), TeamId = team.Id, AccountId = invite.AccountId, TeamMemberType = invite.TeamMemberType, AcceptedInvite = false });
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>Promotes or demotes a member (Normal or Substitute); the captain changes only through the team's owner.</summary>
    [Authorize]
    [HttpPatch("{teamId:guid}/members")]
    public async Task<IActionResult> ChangeMember(Guid teamId, [FromBody] TeamMember changed)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        if (!MayChange(team))
            return Refused("Only the team's owner or a manager may change members.");
        var member = changed == null ? null
            : team.Members.FirstOrDefault(m => m.Id == changed.Id) ?? team.Members.FirstOrDefault(m => m.AccountId == changed.AccountId);
        if (member == null)
            return NotFound("Team member not found.");
        if (member.TeamMemberType == TeamMemberTypeEnum.Captain || changed.TeamMemberType == TeamMemberTypeEnum.Captain)
            return BadRequest("The captain changes only by making another member captain.");
        member.TeamMemberType = changed.TeamMemberType;
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>Removes every member (the first step of disbanding).</summary>
    [Authorize]
    [HttpDelete("{teamId:guid}/members")]
    public async Task<IActionResult> RemoveAll(Guid teamId)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        if (!MayChange(team))
            return Refused("Only the team's owner or a manager may disband the team.");
        Db.TeamMembers.RemoveRange(team.Members);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>The owner or a manager removes a member, or a member leaves. The captain stays.</summary>
    [Authorize]
    [HttpDelete("{teamId:guid}/members/{accountId:guid}")]
    public async Task<IActionResult> Remove(Guid teamId, Guid accountId)
    {
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        if (team == null)
            return NotFound("Team not found.");
        if (accountId != CurrentAccountId && !MayChange(team))
            return Refused("Only the team's owner or a manager may remove members.");
        var member = team.Members.FirstOrDefault(m => m.AccountId == accountId);
        if (member == null)
            return NotFound("Team member not found.");
        if (accountId == team.TeamOwner?.Id)
            return BadRequest("The team captain can't leave the team. Make another member captain or disband the team.");
        Db.TeamMembers.Remove(member);
        await Db.SaveChangesAsync();
        return Ok();
    }

    /// <summary>The invited account accepts, unless it joined another team of the event meanwhile.</summary>
    [Authorize]
    [HttpPost("{teamId:guid}/members/{accountId:guid}/acceptinvite")]
    public async Task<IActionResult> Accept(Guid teamId, Guid accountId)
    {
        if (accountId != CurrentAccountId)
            return Refused("Only the invited account may accept the invitation.");
        var team = await Teams.FirstOrDefaultAsync(t => t.Id == teamId);
        var member = team?.Members.FirstOrDefault(m => m.AccountId == accountId && !m.AcceptedInvite);
        if (member == null)
            return NotFound("No invitation to this team was found.");
        if (await OnAnotherTeamAsync(accountId, team))
            return BadRequest("You are already a member of a team for this event.");
        member.AcceptedInvite = true;
        await Db.SaveChangesAsync();
        return Ok();
    }

    [Authorize]
    [HttpDelete("{teamId:guid}/members/{accountId:guid}/declineinvite")]
    public async Task<IActionResult> Decline(Guid teamId, Guid accountId)
    {
        if (accountId != CurrentAccountId)
            return Refused("Only the invited account may decline the invitation.");
        var member = await Db.TeamMembers.FirstOrDefaultAsync(m => m.TeamId == teamId && m.AccountId == accountId && !m.AcceptedInvite);
        if (member == null)
            return NotFound("No invitation to this team was found.");
        Db.TeamMembers.Remove(member);
        await Db.SaveChangesAsync();
        return Ok();
    }
}
