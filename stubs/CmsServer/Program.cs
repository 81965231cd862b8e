// Stand-in for the kiosk CMS: answers only the requests that the wizard's Communications class
// sends, from the sign-in user, organisations, projects and kiosks in cms-data.json. Links made
// while it runs are kept in memory only.
using System.Security.Cryptography;
using System.Text.Json;

JsonSerializerOptions jsonOptions = new JsonSerializerOptions(JsonSerializerDefaults.Web) { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower };
CmsData data = JsonSerializer.Deserialize<CmsData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cms-data.json")), jsonOptions)!;
HashSet<string> issuedTokens = new HashSet<string>();
object dataLock = new object();

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower);
WebApplication app = builder.Build();

string NewToken(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));
IResult Message(int status, string message) => Results.Json(new { message }, statusCode: status);

// The connection test asks for the server's root.
app.MapGet("/", () => Results.Ok());

// A match hands back a fresh token as the raw value of the Authorization header.
app.MapPost("/api/v2/signin", (SignInRequest request, HttpResponse response) =>
{
    if (request.Email != data.User.Email || request.Password != data.User.Password)
    {
        return Message(StatusCodes.Status401Unauthorized, "The e-mail address or password is not correct");
    }
    string token = NewToken(32);
    lock (dataLock)
    {
        issuedTokens.Add(token);
    }
    response.Headers["Authorization"] = token;
    return Results.Json(new { message = "Signed in" });
});

// Every setup request needs "Authorization: Bearer <token>" with a token issued by the sign-in.
RouteGroupBuilder setup = app.MapGroup("/api/setup").AddEndpointFilter(async (context, next) =>
{
    string authorization = context.HttpContext.Request.Headers.Authorization.ToString();
    bool issued;
    lock (dataLock)
    {
        issued = authorization.StartsWith("Bearer ") && issuedTokens.Contains(authorization.Substring("Bearer ".Length));
    }
    return issued ? await next(context) : Message(StatusCodes.Status401Unauthorized, "Sign in before asking for setup data");
});

setup.MapGet("/organisations", () =>
    Results.Json(new { message = "Organisations found", data = data.Organisations.Select(o => new { o.Uuid, o.Name, o.ParentId }) }));

setup.MapGet("/{organisationUuid}/projects", (string organisationUuid) =>
{
    Organisation? organisation = data.Organisations.Find(o => o.Uuid == organisationUuid);
    return organisation == null
        ? Message(StatusCodes.Status404NotFound, "No organisation " + organisationUuid)
        : Results.Json(new { message = "Projects found", data = organisation.Projects.Select(p => new { p.Uuid, p.Name }) });
});

setup.MapGet("/{projectUuid}/kiosks", (string projectUuid) =>
{
    lock (dataLock)
    {
        Project? project = data.Organisations.SelectMany(o => o.Projects).FirstOrDefault(p => p.Uuid == projectUuid);
        return project == null
            ? Message(StatusCodes.Status404NotFound, "No project " + projectUuid)
            : Results.Json(new { message = "Kiosks found", data = project.Kiosks.Select(k => new { k.Id, k.Name, k.Description, k.PlusId }) });
    }
});

// Gives the kiosk a new PLUS network id, with a password and tokens made for this link.
setup.MapPost("/link", (LinkRequest request) =>
{
    lock (dataLock)
    {
        Kiosk? kiosk = data.Organisations.Find(o => o.Uuid == request.OrganisationUuid)?
            .Projects.Find(p => p.Uuid == request.ProjectUuid)?
            .Kiosks.Find(k => k.Id == request.KioskId);
        if (kiosk == null)
        {
            return Message(StatusCodes.Status404NotFound, "Kiosk " + request.KioskId + " is not in that organisation and project");
        }
        kiosk.PlusId = "PN" + NewToken(5);
        return Results.Json(new
        {
            message = "Kiosk linked",
            data = new
            {
                kiosk_password = NewToken(6),
                plus_network_id = kiosk.PlusId,
                organisation_uuid = request.OrganisationUuid,
                project_uuid = request.ProjectUuid,
                jwt = NewToken(48),
                wayfinder_analytics_credentials = new { access_token = new { value = NewToken(32) }, refresh_token = new { value = NewToken(32) } }
            }
        });
    }
});

// The USD configuration of a linked kiosk, built from its record.
app.MapGet("/wfk/usd/{plusNetworkId}", (string plusNetworkId) =>
{
    lock (dataLock)
    {
        foreach (Organisation organisation in data.Organisations)
        {
            foreach (Project project in organisation.Projects)
            {
                Kiosk? kiosk = project.Kiosks.Find(k => k.PlusId == plusNetworkId);
                if (kiosk != null)
                {
                    return Results.Json(new
                    {
                        configs = new Dictionary<string, string>
                        {
                            ["plus_network_id"] = plusNetworkId,
                            ["kiosk_id"] = kiosk.Id,
                            ["kiosk_name"] = kiosk.Name,
                            ["kiosk_description"] = kiosk.Description,
                            ["organisation_uuid"] = organisation.Uuid,
                            ["organisation_name"] = organisation.Name,
                            ["project_uuid"] = project.Uuid,
                            ["project_name"] = project.Name
                        }
                    });
                }
            }
        }
    }
    return Message(StatusCodes.Status404NotFound, "No kiosk with PLUS network id " + plusNetworkId);
});

app.Run("http://localhost:5080");

record SignInRequest(string? Email, string? Password);
record LinkRequest(string? PlusNetworkId, string? OrganisationUuid, string? ProjectUuid, string? KioskId);

class CmsData
{
    public SignInRequest User { get; set; } = new SignInRequest(null, null);
    public List<Organisation> Organisations { get; set; } = new List<Organisation>();
}

class Organisation
{
    public string Uuid { get; set; } = "";
    public string Name { get; set; } = "";
    public int? ParentId { get; set; }
    public List<Project> Projects { get; set; } = new List<Project>();
}

class Project
{
    public string Uuid { get; set; } = "";
    public string Name { get; set; } = "";
    public List<Kiosk> Kiosks { get; set; } = new List<Kiosk>();
}

class Kiosk
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public string? PlusId { get; set; }
}
