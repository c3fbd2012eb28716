/*
 * Decodes the middle, payload segment of a JWT from base64url into a dictionary of its claims.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LorneMex
{
    public static class JwtHelper
    {
        public static Dictionary<string, object> DecodePayload(string token)
        {
            string payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // Base64url drops the padding, so '=' is added up to a multiple of four. A
            // 22-character payload gets (4 - 22 % 4) % 4 = 2, and a 24-character one gets none.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JsonUtil.JsonStringToDictionary<string, object>(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
