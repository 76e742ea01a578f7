namespace DllSmClientMan {
  /// <summary>
  /// There is no constructor, so strings start null and every ulong setting starts at 0.
  /// </summary>
  class SmMgmtServer {
    public ulong AutoTransfer;       // 자동파일 전송
    public string Description;       // 서버 설명
    public ulong EventDiscardDuration; // 장비 네트워크 이벤트 저장 폐기 구간 (단위: 초)
    public ulong EventFilter;        // 이벤트 필터
    /// <summary>
    /// This is a ulong, so the keep/discard answer is carried as a number rather than a bool.
    /// </summary>
    public ulong KeepDeviceEvent;    // 장비에서 이벤트 발생후 정해진 시간 (1, 3, 5 분) 지나면 이벤트 폐기 [응답] true : keep, false : discard
    public ulong LockMaintainTime;   // 관리자 로그인 실패 시 계정 Lock 유지 시간
    public ulong LogExpireDay;       // 운영 로그 보관 기간
    public string Name;              // 서버 계정 이름
    public string NameExt;
    public string ParentUID;
    public ulong PasswordChangePeriod;
    public ulong PasswordMissCount;
    public string SystemManagerOID;
    public ulong Type;
    public string UID;
    public string Version;
  };
}
