// Stand-in for the content server's sign-in client (a client library that can't be had here):
// hands out a fresh temporary token on each call, with no user store behind it.
using System;

namespace UBIK.Service
{
    public class PublicAuthenticationManager
    {
        public string GetTemporaryToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
