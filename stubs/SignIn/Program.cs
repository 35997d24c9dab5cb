// Stand-in for the product's sign-in service (not rebuilt here): prints an HS256 JWT, signed
// with the key in src/appsettings.json, whose claims are the "type=value" arguments, e.g.
//   dotnet run --project stubs/SignIn -- UserId=1 RealName=张三 ProjectId=100 OwnerId=10
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

var settings = JsonDocument.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json")));
var key = settings.RootElement.GetProperty("Jwt").GetProperty("Key").GetString();
var claims = args.Select(a => a.Split('=', 2)).Where(p => p.Length == 2).Select(p => new Claim(p[0], p[1]));
Console.WriteLine(new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
{
    Subject = new ClaimsIdentity(claims),
    Expires = DateTime.UtcNow.AddHours(12),
    SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes(key)), SecurityAlgorithms.HmacSha256),
}));
