/*
 * Pairs a login name with its password for the uint-keyed GlobalInfo.Logins map.
 */
namespace VideoDownloader.GlobalSettings {
  public class LoginInfo {
    public string m_login;
    public string m_password;
    public LoginInfo(string login, string password) {
      m_login = login;
      m_password = password;
    }
  }
}
