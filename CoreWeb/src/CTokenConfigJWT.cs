/*
 * Holds JWT settings: token lifetime in minutes (2880 is two days), signing algorithm URI and
 * claims.
 */
using System.Security.Claims;

namespace Core.Web;

public class CTokenConfigJWT
{
   public int ExpireMinutes { get; set; } = 2880;
   public string SecurityAlgorithm { get; set; } = "http://www.w3.org/2001/04/xmldsig-more#hmac-sha256";
   public Claim[] Claims { get; set; } = [];
}
