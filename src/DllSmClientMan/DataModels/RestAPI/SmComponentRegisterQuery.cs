/*
 * A request with a signed type and an oid, and a result that holds only a UID string.
 */
namespace DllSmClientMan
{
  class SmComponentRegisterQuery
  {
    public long type;
    public string oid;
  }

  class SmComponentRegisterResult
  {
    public string UID;
  }
}
