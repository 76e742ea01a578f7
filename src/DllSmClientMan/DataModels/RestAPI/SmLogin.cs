/*
 * Two field-only shapes: one with client version, id, ip, password and a service code, the other
 * with session, user, group and license strings plus signed numbers.
 */
namespace DllSmClientMan
{
  class SmLoginRequest
  {
    public string clientVersion;
    public string id;
    public string ip;
    public string password;
    public long service;
  }

  class SmLoginResponse
  {
    public long HeartbeatInterval;
    public string LicenseCap;
    public long LicenseFeatureID;
    public long PasswordChangePeriod;
    public long ServerType;
    public string SessionId;
    public string UID;
    public string UserGroupUID;
  }
}
