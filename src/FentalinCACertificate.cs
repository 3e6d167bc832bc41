/*
 * Holds a certificate embedded as a Base64 string, turns it into an X509Certificate2 on first use,
 * and then returns that cached instance. The request helpers in ViewCacheLauncher copy it into
 * each HTTP handler as a client certificate.
 */
using System;
using System.Security.Cryptography.X509Certificates;

namespace UBIK.VCL
{
    public static class FentalinCACertificate
    {
        const string m_FentalinCA_BASE64 = "MIIC/DCCAeigAwIBAgIQcls7bAclPIdCkciplGsILTAJBgUrDgMCHQUAMBcxFTATBgNVBAMTDEF1Z21lbnN5cyBDQTAeFw0xMzEyMDMxMzQ0MjRaFw0zOTEyMzEyMzU5NTlaMBcxFTATBgNVBAMTDEF1Z21lbnN5cyBDQTCCASIwDQYJKoZIhvcNAQEBBQADggEPADCCAQoCggEBALftHiIFvkYvytF/dSCFnco9ilo9B+6dru838fuXVLHtdcrMBeh/BKTIMPhlyBZtEHoKt2E1OsvbQU/s1qjKqHYghJXW3M1pRD1eP2SlX/jhrBrUETGa10L4w3Fl8+llH4YajBqMRxBdBu6cxqdLpUYh7rpbSSBu2wMnjuq120rYiqwkNW+MIqQ8b3HLvqB5c5Nx8MdEA/xDV1QpFt6Vd0bPBySTONC7LUUdL7sTB3jciXD64mnmI+bH1kNqQ2mMO1Vnlc2/4nJ343SlhW5lH//jIAq4MJu2U2GqVEVf8vYoaKzka6E0LE9HnyK0NdIHlHuc//SiGKfGx6NEpZl/Zb8CAwEAAaNMMEowSAYDVR0BBEEwP4AQGkCkPXZBV5AfHRpZLR5hE6EZMBcxFTATBgNVBAMTDEF1Z21lbnN5cyBDQYIQcls7bAclPIdCkciplGsILTAJBgUrDgMCHQUAA4IBAQAnG+anw8Jk7y3fCNPe2mo2zOkJqUecknuPp0pyekGfIYh+XbNy23qbGaS4m2z+FO4q9Ai1q7g4jpBZxRIgGSEpwelu5F7PfBA4/t+MHk6KP05cdMW53fH1SCVHV8AOjqA5MEDohRu+zWHuo8FBMFaA0nCJtGSCIRVLen5qw0FxoHXqAYhm7pMgHSvuZe1q9cNz+cFbb45z96Iz9IttPjx/e3j+HluP9PTfDRp7vYQxMC5W7Zt3hSIHw8gqHJtv3SC7+OzpQs3i1WQg1iQfeYA2q8NrcjpksTg5ct03JKcO6Iru/98d+7fPwtvgBuHOjNyyZ7n3XDGf7iujAprgvR9f";

        private static X509Certificate2 m_Certificate;
        /// <summary>
        /// Decoding happens only while the field is still null. Once the first read has set it,
        /// later reads reuse the same object instead of decoding the Base64 text again.
        /// </summary>
        public static X509Certificate2 Certificate
        {
            get 
            {
                if (m_Certificate == null)
                    m_Certificate = new X509Certificate2(Convert.FromBase64String(m_FentalinCA_BASE64));
                return m_Certificate;
            }
        }

    }
}
