/*
 * Builds download links for a Pandora TV video from one player-query response. ParseSingleVideo
 * pulls the user and program IDs out of the page URL and requests the channel player query once.
 * It then passes the raw response text to the title and quality parsers. Each quality listed under
 * the limelight key yields one URL. To build it, the vodUrl base is moved onto a trans-idx host,
 * its CDN host segment and quality folder are swapped to suit that quality, and the file path plus
 * &ms=0 is appended. Parsing uses regexes and string splits rather than a JSON reader.
 */
using System;
using System.Collections.Generic;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using System.Text.RegularExpressions;
using System.Net;
using System.IO;

namespace VideoDownloader.SupportedSite
{
	public class Pandora : VideoDownloader.SupportedSite.AbstractSite
	{
        public override VideoDownloader.Interface.SiteID SiteID
		{
            get
			{
                return SiteID.Pandora;
			}
		}

		public Pandora()
		{
		}

		/// <summary>
		/// Pairs a quality label such as sd or hd with the file path the response lists for it.
		/// </summary>
		private class QualityUrlProperties
		{
			private string url;
			private string quality;

			public string Quality {
				get {
					return quality;
				}
			}

			public string Url {
				get {
					return url;
				}
			}
			
			public QualityUrlProperties(string url, string quality)
			{
				this.url = url;
				this.quality = quality;
			}
		}
		
		/// <summary>
		/// Splitting on ? and &amp; makes each query parameter a name=value piece. For example,
		/// ...?ch_userid=abc&amp;prgid=123 sets userid to abc and prgid to 123. Either id or prgid
		/// fills prgid, and the later one wins if both appear. Parameters that are absent leave the
		/// caller's values untouched. A matching name with no '=' makes nameValue[1] throw.
		/// </summary>
		private static void ParseUrl(string url, ref string userid, ref string prgid)
		{
			var splitters = new char[]{ '?', '&' };
			string[] urlParts = url.Split(splitters);
			
			foreach (var partialUrl in urlParts) {
				string[] nameValue = partialUrl.Split(new char[]{ '=' });
				string name = nameValue[0];
				switch (name) {
					case "ch_userid":
						userid = nameValue[1];
						break;
					case "id":
					case "prgid":
						prgid = nameValue[1];
						break;
					default:
						break;
				}
			}
		}
		
		private string GetRequest(string userid, string prgid)
		{
			// This one response feeds the title, the base URL and the quality map, so
			// ParseSingleVideo requests it once and shares the text.
			var url = "http://channel.pandora.tv/video/php/php.player.query.php?" +
				"prgid=" + prgid + "&" +
				"ch_userid=" + userid + "&" +
				"HIT=off&player=channel&count=on&dummy=70615";
			var request = WebRequest.Create(url);

			//2. getting response from the server
			using (var response = request.GetResponse())
			//3. Converting response stream into string representation
			using (var reader = new StreamReader(response.GetResponseStream()))
				return reader.ReadToEnd();
		}
		
		private string GetUrlBase(string request)
		{
			// Captures the span from the vodUrl key to the filesize key; the first double-quoted
			// piece of that span is the base URL. If vodUrl is missing the capture is empty, and
			// indexing [1] throws IndexOutOfRangeException.
			string urlBase_tag = System.Text.RegularExpressions.Regex.Match(request,
			                                                                ".*?\"vodUrl\".*?:(.+)\"filesize\"", RegexOptions.Singleline).Groups[1].ToString();
			var urlBase_tags = urlBase_tag.Split(new char[]{ '"' });
			string urlBase = urlBase_tags[1] + "?";
			return urlBase.Replace("http://", "http://trans-idx.tvii.com/");
		}
		
		private List<QualityUrlProperties> GetQualityUrlProperties(string request)
		{
			// {"limelight":{"sd":"20120121\/39128043.flv","hd":"20120121\/39128039.flv"}
			string qualityMap = Regex.Match(request, ".*?\"limelight\".*?:(.+)", RegexOptions.Singleline).Groups[1].ToString();
			
			var splitters = new char[]{ '{', '}' };
			// Element [1] after splitting on braces is the text inside the first {...} after the
			// limelight key. Each comma-separated "label":"path" pair, split on quotes, gives the
			// label at [1] and the path at [3]. With the sample above, the first pair gives
			// quality sd and url 20120121\/39128043.flv.
			qualityMap = qualityMap.Split(splitters)[1];
			
			string[] qualityPairs = qualityMap.Split(new char[]{ ',' });
			List<QualityUrlProperties> ret = new List<QualityUrlProperties>();
			
			foreach (var qualityPair in qualityPairs) {
				string url = qualityPair.Split(new char[]{ '"' })[3];
				string quality = qualityPair.Split(new char[]{ '"' })[1];
				ret.Add(new QualityUrlProperties(url, quality));
			}
			return ret;
		}
		
		private string GetTitle(string request)
		{
			var title =  Regex.Match(request, ".*?\"vodTitle\".*?:(.+)\"thumbnail\"", RegexOptions.Singleline).Groups[1].ToString();
			// The title is the first quoted string after vodTitle; the capture itself runs up to
			// the thumbnail key.
			return title.Split(new char[]{ '"' })[1];
		}
		
		/// <summary>
		/// Infers which quality folder the base URL already uses by substring. It checks hd, vld
		/// and sd in that order and falls back to flv, so "hd" anywhere in the host or path wins
		/// first.
		/// </summary>
		private string GetDefaultQuality(string urlBase)
		{
			if (urlBase.Contains("hd")) {
				return "hd";
			} else if (urlBase.Contains("vld")) {
				return "vld";
			} else if (urlBase.Contains("sd")) {
				return "sd";
			} else
				return "flv";
		}
		
		private void UpdateUrlBase(ref string urlBase, QualityUrlProperties qProp)
		{
			var defaultQuality = GetDefaultQuality(urlBase);
			
			// flvcdn2 hosts become flvorgx2 when the requested quality equals the detected
			// default, and flvchmt2 otherwise. Plain flvcdn hosts become flvorgx or flvchmt by the
			// same rule.
			if (urlBase.Contains("flvcdn2")) {
				if (qProp.Quality != defaultQuality) {
					urlBase = urlBase.Replace("flvcdn2", "flvchmt2");
				} else {
					urlBase = urlBase.Replace("flvcdn2", "flvorgx2");
				}
			} else {
				if (qProp.Quality != defaultQuality) {
					urlBase = urlBase.Replace("flvcdn", "flvchmt");
				} else {
					urlBase = urlBase.Replace("flvcdn", "flvorgx");
				}
			}

			// Swaps the detected folder for the requested one; for example, /sd/ becomes /hd/ when
			// the base was detected as sd and hd is requested. If the detected label is not a
			// folder in the path, the path is unchanged.
			urlBase = urlBase.Replace("/" + defaultQuality + "/", "/" + qProp.Quality + "/");
		}

		List<string> GetQualityUrls(string request)
		{
			var qUrlP = GetQualityUrlProperties(request);
			var ret = new List<string>();
			qUrlP.ForEach(q =>
			              {
			              	var url = MakeQualityUrl(request, q);
			              	ret.Add(url);
			              });
			return ret;
		}

		private string MakeQualityUrl(string request, QualityUrlProperties qProp)
		{
			// GetUrlBase parses the response again for every quality. Each URL therefore starts
			// from the unmodified base, not from one already rewritten for an earlier quality.
			string urlBase = GetUrlBase(request);
			UpdateUrlBase(ref urlBase, qProp);
			return urlBase + qProp.Url + "&ms=0";
		}

		protected override bool isSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page)
		{
			return true;
		}

		protected override void ParseSingleVideo(VideoDownloader.SupportedSite.AbstractSite.PageData page, VideoDownloader.Interface.SingleVideoInfo singleVideoInfo)
		{
			// When the page URL lacks a parameter, these empty defaults go into the query
			// unchanged.
			string userid = "";
			string prgid = "";
			ParseUrl(page.m_url, ref userid, ref prgid);
			
			var request = GetRequest(userid, prgid);
			singleVideoInfo.m_title = GetTitle(request);
			var qualityUrls = GetQualityUrls(request);
			qualityUrls.ForEach(q =>
				{
                    var quality = new QualityInfo(q);
                    singleVideoInfo.AddVideoLinkInfo(quality);
  	                });
		}
	}
}
