/*
 * License list wrapper created empty by its constructor. Each key entry keeps a signed Activate
 * number and id, product, server and UID strings.
 */
using System.Collections.Generic;
namespace DllSmClientMan
{
  class SmLicenseKeyInfoList
  {
    public List<SmLicenseKeyInfo> License;
    public SmLicenseKeyInfoList()
    {
      License = new List<SmLicenseKeyInfo>();
    }
  }
  class SmLicenseKeyInfo
  {
    public long Activate;
    public string LicenseID;
    public string ProductName;
    public string ServerName;
    public string UID;
  }
}
