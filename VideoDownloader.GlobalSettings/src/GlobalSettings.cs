/*
 * Holds the shared settings on the HttpGen singleton: Init stores a GlobalInfo there, and
 * GlobalInfo() reads it back, creating the singleton on first use.
 */
using System.Collections.Generic;

namespace VideoDownloader.GlobalSettings {
  public class GlobalInfo {
    public Dictionary<uint, LoginInfo> Logins = new Dictionary<uint, LoginInfo>();
    public string m_proxy;
    public string m_username;
    public string m_password;
  }

  public static class GlobalSettings {
    public static GlobalInfo GlobalInfo() {
      return HttpGen.Instance().GlobalInfo;
    }

    public static void Init(GlobalInfo info) {
      HttpGen.Instance().Init(info);
    }
  }
}
