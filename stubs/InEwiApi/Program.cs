// Stand-in for the InEwi API, a hosted service that can't be reached here, so the client
// (src/) can run and be tested here. It holds its team in memory and serves only the calls the
// client makes, in the wire names of src/Models/Request and src/Models/Response.
// Start: dotnet run --project stubs/InEwiApi -- --urls http://127.0.0.1:5080 --ApiKey demo-key
using System.Net.Mail;

var app = WebApplication.CreateBuilder(args).Build();
var apiKey = app.Configuration["ApiKey"];
var team = new List<Member>();

app.Use(async (context, next) =>
{
    if (string.IsNullOrEmpty(apiKey) || context.Request.Headers["x-api-key"] != apiKey)
    {
        await Results.Problem(statusCode: StatusCodes.Status401Unauthorized).ExecuteAsync(context);
        return;
    }

    await next(context);
});

app.MapGet("/api/v1/team", (bool? isActive, bool? isHidden, Guid[]? tagIds, string? search) =>
{
    lock (team)
    {
        var members = team.Where(m => (isActive == null || m.IsActive == isActive)
            && (isHidden == null || m.IsHidden == isHidden)
            && (tagIds == null || tagIds.Length == 0 || m.TagIds.Intersect(tagIds).Any())
            && (string.IsNullOrEmpty(search)
                || new[] { m.FirstName, m.Surname, m.Email }.Any(v => v != null && v.Contains(search, StringComparison.OrdinalIgnoreCase))));
        return Results.Ok(new { members = members.ToList() });
    }
});

app.MapPost("/api/v1/team", (MemberBody body) =>
{
    lock (team)
    {
        return Store(new Member(Guid.NewGuid(), null, null, null, null, new List<Guid>(), null, null, true, false), body);
    }
});

app.MapPatch("/api/v1/team/{id:guid}", (Guid id, MemberBody body) =>
{
    lock (team)
    {
        var member = team.FirstOrDefault(m => m.Id == id);
        return member == null ? NotFound(id) : Store(member, body);
    }
});

app.MapDelete("/api/v1/team/{id:guid}", (Guid id) =>
{
    lock (team)
    {
        return team.RemoveAll(m => m.Id == id) == 0 ? NotFound(id) : Results.NoContent();
    }
});

app.Run();

static IResult NotFound(Guid id) =>
    Results.Problem(statusCode: StatusCodes.Status404NotFound, detail: $"Team member {id} not found");

// Applies each field sent with a value, checks the result against the other members and, when
// valid, stores it in place of the old member (or as a new one).
IResult Store(Member old, MemberBody body)
{
    var member = old with
    {
        FirstName = body.FirstName ?? old.FirstName,
        Surname = body.Surname ?? old.Surname,
        Email = body.Email ?? old.Email,
        CustomEmployeeId = body.CustomEmployeeId ?? old.CustomEmployeeId,
        TagIds = body.TagIds ?? old.TagIds,
        RoleId = body.RoleId ?? old.RoleId,
        DefaultWorkPositionId = body.DefaultWorkPositionId ?? old.DefaultWorkPositionId
    };
    var others = team.Where(m => m.Id != member.Id).ToList();
    var errors = new Dictionary<string, string[]>();
    if (string.IsNullOrWhiteSpace(member.FirstName))
        errors["firstName"] = new[] { "First name is required" };
    if (string.IsNullOrWhiteSpace(member.Surname))
        errors["surname"] = new[] { "Surname is required" };
    if (member.Email != null && !(MailAddress.TryCreate(member.Email, out var address) && address.Address == member.Email))
        errors["email"] = new[] { "Not a valid e-mail address" };
    else if (member.Email != null && others.Any(m => string.Equals(m.Email, member.Email, StringComparison.OrdinalIgnoreCase)))
        errors["email"] = new[] { "E-mail is already taken" };
    if (member.CustomEmployeeId != null && others.Any(m => m.CustomEmployeeId == member.CustomEmployeeId))
        errors["customEmployeeId"] = new[] { "Custom employee id already exists" };
    if (errors.Count > 0)
        return Results.ValidationProblem(errors);

    var index = team.FindIndex(m => m.Id == member.Id);
    if (index < 0)
        team.Add(member);
    else
        team[index] = member;
    return Results.NoContent();
}

record Member(Guid Id, string? FirstName, string? Surname, string? Email, string? CustomEmployeeId,
    List<Guid> TagIds, string? RoleId, Guid? DefaultWorkPositionId, bool IsActive, bool IsHidden);

record MemberBody(string? FirstName, string? Surname, string? Email, List<Guid>? TagIds, string? RoleId,
    Guid? DefaultWorkPositionId, string? CustomEmployeeId);
