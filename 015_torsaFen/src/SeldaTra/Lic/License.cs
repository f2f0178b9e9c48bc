/*
 * Declares a license class with a fixed GUID attribute that names GDLicenseProvider as its license
 * provider; GetGuid returns that GUID as a string.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Licensing;

namespace torsaFen.SeldaTra.Lic
{


    [LicenseProvider(typeof(GDLicenseProvider))]
    [Guid("808f1662-b5f4-466e-bd93-cf2d9962e6b2")]
    public class License : GDLicenseManager
    {
        public License()
        {
        }

        public string GetGuid()
        {
            Guid thisguy = typeof(License).GUID;
            return thisguy.ToString();
        }
    }
}
