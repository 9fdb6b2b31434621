using System;
using VideoDownloader.Interface;
using VideoDownloader.Miscellaneous;
using VideoDownloader.SupportedSite.SitesCommon;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using HtmlAgilityPack;

namespace VideoDownloader.SupportedSite
{
    public class Globotv : AbstractSite
    {
        private readonly IHttpOperations _operations;

        public override SiteID SiteID
        {
            get
            {
                return SiteID.Globotv;
            }
        }

        public Globotv()
        {
            _operations = VideoDownloader.Miscellaneous.HTTPOperations.Instance;
        }

        private void FillQualityInfo(QualityInfo qualityInfo, JToken resource)
        {
            qualityInfo.m_formatType = FormatType.MPEG;
            
            FormatCodecAudioAdapter audio = new FormatCodecAudioAdapter();
            audio.CodecID = CodecID.AAC;            
            audio.Channels = 2;
            audio.SampleRate = 44100;
            qualityInfo.m_audio = audio;

            FormatCodecVideoAdapter video = new FormatCodecVideoAdapter();
            video.Bitrate = resource["bitrate"].ToObject<int>() * 1000;
            video.Width = (int)(resource["height"].ToObject<int>() * resource["aspect_ratio"].ToObject<double>());
            video.Height = resource["height"].ToObject<int>();
            video.CodecID = CodecID.H264;
            qualityInfo.m_video = video;

            switch (resource["definition"].ToObject<string>())
            {
                case "SD":
                    qualityInfo.m_audio.Bitrate = 192000;
                    break;

                case "ED":
                    qualityInfo.m_audio.Bitrate = 128000;
                    break;

                case "HD":
                    qualityInfo.m_audio.Bitrate = 192000;
                    break;

                default:
                    break;
            }
        }

        private string GenerateVideoParameter(string hash)
        {
            string time = SignTime(hash);
            string padding = RandomPadding();

            string md5 = VideoDownloader.SupportedSite.SitesCommon.MD5Globo.GetMD5Base64Hash(hash.Substring(22,22)+time+padding);

            return hash.Substring(0,2) + hash.Substring(2,10) + hash.Substring(12,10) + time + padding + md5;
        }

        protected override bool isSingleVideo(PageData page)
        {
            return true;
        }

        protected override void ParseSingleVideo(PageData page, SingleVideoInfo singleVideoInfo)
        {
            page.m_data = _operations.RequestSource(page.m_url);

            HtmlDocument content = new HtmlDocument();
            content.LoadHtml(page.m_data);

            string videoId = content.DocumentNode.SelectSingleNode("//*[@id=\"catalogo-palco\"]/div/div[5]").Attributes["data-video-id"].Value;

            string jsonString = _operations.RequestSource(string.Format("http://api.globovideos.com/videos/{0}/playlist",videoId));
            
            JObject playlist = JObject.Parse(jsonString);

            JToken video = playlist["videos"][0];
            
            foreach (var resource in video["resources"])
            {
                string linkData = _operations.RequestSource("http://security.video.globo.com/videos/" + video["id"].ToObject<string>() + "/hash?resource_id=" + resource["_id"].ToObject<string>());
                JObject linkResult = JObject.Parse(linkData);

                if (linkResult["http_status_code"] == null)
                {
                    string hash = linkResult["hash"].ToObject<string>();
                    
                    string hashCode = GenerateVideoParameter(hash);

                    string url = resource["url"].ToObject<string>() + "?" + hashCode;
                    QualityInfo qualityInfo = new QualityInfo(url);
                    FillQualityInfo(qualityInfo, resource);
                    qualityInfo.m_useMultiThreadDownload = false;
                    singleVideoInfo.AddVideoLinkInfo(qualityInfo);                    
                }
                else
                {
                    m_code = 72;
                    return;
                }   
             }

            singleVideoInfo.m_duration = video["resources"][0]["duration"].ToObject<Int64>()/1000;
            singleVideoInfo.m_title = video["title"].ToObject<string>();
            var nodes = content.DocumentNode.SelectNodes("//meta[@itemprop=\"thumbnailUrl\"]");
            if (nodes != null)
            {
                singleVideoInfo.m_thumbnail = nodes[0].Attributes["content"].Value;
            }
        }

        private string RandomPadding()
        {
            double output = Math.Round(new Random().NextDouble() * 10000000000);

            string paddedOutput = output.ToString();
            if (paddedOutput.Length < 10)
            {
                int padLength = paddedOutput.Length;
                for (int i = 0; i < (10 - padLength); i++)
                {
                    paddedOutput = "0" + paddedOutput;
                }
            }

            return paddedOutput;
        }

        private string SignTime(string hash)
        {
            return (int.Parse(hash.Substring(2,10)) + 86400).ToString();
        }
    }
}
