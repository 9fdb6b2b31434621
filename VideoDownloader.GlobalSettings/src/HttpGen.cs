/*
 * Builds HttpWebRequest objects that share proxy settings and keep cookies separately for each
 * thread. Instance() creates one HttpGen under a lock and, on first creation, turns on lenient
 * header parsing. Init must be given a GlobalInfo before requests are built, because InitProxy
 * reads its proxy fields. CreateRequest(url) and GetResponse both use the calling thread's cookie
 * container, so calls on one thread carry a session forward.
 */
using System;
using System.Net;
using System.Reflection;
using System.Collections.Generic;
using System.Threading;
using NLog;

namespace VideoDownloader.GlobalSettings {
  public interface IHttpGen {
    GlobalInfo GlobalInfo { get; }
  }

  public class HttpGen : IHttpGen {
    static HttpGen m_instance = null;
    /// <summary>
    /// Maps each ManagedThreadId to that thread's cookies, and is touched only under
    /// lock(typeof(HttpGen)), the same lock Instance() uses.
    /// </summary>
    Dictionary<int, CookieContainer> _cookieContainers = new Dictionary<int, System.Net.CookieContainer>();
    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    GlobalInfo m_globalInfo;
    public CookieContainer Cookie {
      get {
        return GetCookieContainerPerThread();
      }
    }
    public GlobalInfo GlobalInfo {
      get {
        return m_globalInfo;
      }
      private set {
        m_globalInfo = value;
      }
    }
    public bool UseProxy {
      get {
        return !string.IsNullOrEmpty(GlobalInfo.m_proxy);
      }
    }
    HttpGen() {
      // Raises the process-wide connection limit per host to 100, so parallel downloads are not
      // held to the default limit.
      System.Net.ServicePointManager.DefaultConnectionLimit = 100;
    }

    public void ClearCookie() {
      var id = Thread.CurrentThread.ManagedThreadId;
      lock(typeof(HttpGen)) {
        // A thread that already has a container gets a fresh empty one; otherwise nothing changes,
        // and the next lookup creates one anyway.
        if (_cookieContainers.ContainsKey(id)) {
          _cookieContainers.Remove(id);
          _cookieContainers.Add(id, new CookieContainer());
        }
      }
    }

    public HttpWebRequest CreateRequest(string url) {
      var req = (HttpWebRequest)WebRequest.Create(url);
      req.CookieContainer = GetCookieContainerPerThread();
      InitProxy(req);
      return req;
    }

    public HttpWebRequest CreateRequest(string url, CookieCollection cookieCollection) {
      var req = (HttpWebRequest)WebRequest.Create(url);
      // Seeds a new container with only the given cookies, so the thread's stored cookies are not
      // sent with this request.
      req.CookieContainer = new CookieContainer();
      req.CookieContainer.Add(cookieCollection);
      InitProxy(req);
      return req;
    }

    CookieContainer GetCookieContainerPerThread() {
      var id = Thread.CurrentThread.ManagedThreadId;
      lock(typeof(HttpGen)) {
        if (!_cookieContainers.ContainsKey(id)) {
          _cookieContainers.Add(id, new CookieContainer());
        }
        return _cookieContainers[id];
      }
    }

    public HttpWebResponse GetResponse(HttpWebRequest req) {
      HttpWebResponse res = null;
      try {
        res = (HttpWebResponse)req.GetResponse();
        // Stores the response cookies for the calling thread even when the request used its own
        // container.
        GetCookieContainerPerThread().Add(res.Cookies);
      }
      catch (Exception ex) {
        // Any failure, including HTTP error statuses that GetResponse throws as WebException, is
        // logged, and the caller sees only a null return.
        Logger.WarnException("HttpGen GetResponce failed", ex);
      }
      return res;
    }

    public void Init(GlobalInfo info) {
      GlobalInfo = info;
    }

    void InitProxy(HttpWebRequest req) {
      if (!string.IsNullOrEmpty(GlobalInfo.m_proxy)) {
        req.Proxy = new WebProxy(GlobalInfo.m_proxy);
        // Credentials are attached only when a username is set.
        if (!string.IsNullOrEmpty(GlobalInfo.m_username))
          req.Proxy.Credentials = new NetworkCredential(GlobalInfo.m_username, GlobalInfo.m_password);
      }
    }

    public static HttpGen Instance() {
      if (m_instance == null) {
        lock (typeof(HttpGen)) {
          if (m_instance == null) {
            m_instance = new HttpGen();
            ToggleAllowUnsafeHeaderParsing(true);
          }
        }
      }
      return m_instance;
    }

    /// <summary>
    /// Uses reflection to set System.Net's internal useUnsafeHeaderParsing field. Returns false if
    /// the type, the instance or the field is missing, and true once the value is written.
    /// </summary>
    public static bool ToggleAllowUnsafeHeaderParsing(bool enable) {
      Assembly assembly = Assembly.GetAssembly(typeof(System.Net.Configuration.SettingsSection));
      if (assembly != null) {
        Type settingsSectionType = assembly.GetType("System.Net.Configuration.SettingsSectionInternal");
        if (settingsSectionType != null) {
          object anInstance = settingsSectionType.InvokeMember("Section", 
            BindingFlags.Static | BindingFlags.GetProperty | BindingFlags.NonPublic, null, null, new object[] { });
          if (anInstance != null) {
            FieldInfo aUseUnsafeHeaderParsing = settingsSectionType.GetField("useUnsafeHeaderParsing", BindingFlags.NonPublic | BindingFlags.Instance);
            if (aUseUnsafeHeaderParsing != null) {
              aUseUnsafeHeaderParsing.SetValue(anInstance, enable);
              return true;
            }
          }
        }
      }
      return false;
    }
  }
}
