/*
 * Static helpers that pull substrings out of page text by start and end markers, read tag text and
 * attributes from XML fetched through HTTPOperations.Instance, turn duration and size text into
 * numbers, and read byte ranges over HTTP or from a local file. The marker scan in GetHtmlElement
 * is the core: the short overloads pass addPos 0 to the addPos form, and IsExpressionExist builds
 * its start and end markers from one string. Most bool-returning methods hand results back through
 * ref parameters and turn exceptions into false, though ParseSec, GetByteSequenceFromHttp and
 * SetHeadersToWebRequest let them escape. The class has no fields, so calls share no state of
 * their own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using VideoDownloader.GlobalSettings;

namespace VideoDownloader.Miscellaneous
{
    public static class Misc
    {
        /// <summary>
        /// Result codes of a site parser's own steps; the redirect and unsupported codes have the
        /// values of the shared ERROR_CODE.RETRY_REDIRECT and NOT_SUPPORTED_URL.
        /// </summary>
        public enum ErrorCode : uint
        {
            SUCCESS = 0,
            UNSUPPORTED = 62,
            GO_TO_REDIRECTURL = 74,
            MUST_LOGIN = 92,
            LOGIN_AGAIN = 94
        }

        /// <summary>
        /// Forwards to the addPos overload with addPos 0, so the match ends just before finalExpr;
        /// the end position is discarded.
        /// </summary>
        public static bool GetHtmlElement(string htmlDoc, string startExpr, string finalExpr, ref string htmlElement)
        {
            int finalExprPos = 0;
            return GetHtmlElement(htmlDoc, startExpr, finalExpr, 0, ref htmlElement, ref finalExprPos);
        }

        /// <summary>
        /// Returns the text between the first occurrence of startExpr and the first finalExpr after
        /// it, and sets finalExprPos to the index where that finalExpr starts. Example: in
        /// "key=abc;rest" with "key=" and ";" the result is "abc" and finalExprPos is 7. Only the
        /// first startExpr is tried: if no finalExpr follows it, the method fails rather than
        /// looking for a later startExpr.
        /// </summary>
        public static bool GetHtmlElement(string htmlDoc, string startExpr, string finalExpr, ref string htmlElement, ref int finalExprPos)
        {
            if (htmlDoc == null || htmlDoc.Length == 0)
                return false;

            try
            {
                for (int i = 0; i < htmlDoc.Length; ++i)
                {
                    // With a null startExpr the prefix before the first finalExpr is returned;
                    // finalExpr must then be non-null, since a null one throws and the catch turns
                    // that into false.
                    if (startExpr == null)
                    {
                        for (int j = 0; j < htmlDoc.Length; ++j)
                        {
                            if (j + finalExpr.Length > htmlDoc.Length)
                            {
                                htmlElement = null;
                                return false;
                            }

                            if (!htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                continue;

                            htmlElement = htmlDoc.Substring(0, j);
                            finalExprPos = j;
                            return true;
                        }
                    }
                    else if (i + startExpr.Length > htmlDoc.Length)
                    {
                        htmlElement = null;
                        return false;
                    }
                    else if (htmlDoc.Substring(i, startExpr.Length).Equals(startExpr))
                    {
                        if (finalExpr != null)
                        {
                            for (int j = i + startExpr.Length; j < htmlDoc.Length; ++j)
                            {
                                // Reaching the end without finding finalExpr fails outright; later
                                // occurrences of startExpr are not tried.
                                if (j + finalExpr.Length > htmlDoc.Length)
                                {
                                    htmlElement = null;
                                    return false;
                                }

                                if (!htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                    continue;

                                htmlElement = htmlDoc.Substring(i + startExpr.Length, j - i - startExpr.Length);
                                finalExprPos = j;
                                return true;
                            }
                        }
                        else
                        {
                            // With a null finalExpr the rest of the document after startExpr is
                            // returned and finalExprPos keeps its incoming value.
                            htmlElement = htmlDoc.Substring(i + startExpr.Length, htmlDoc.Length - i - startExpr.Length);
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Same as the addPos overload below but discards the end position.
        /// </summary>
        public static bool GetHtmlElement(string htmlDoc, string startExpr, string finalExpr, int addPos, ref string htmlElement)
        {
            int finalExprPos = 0;
            return GetHtmlElement(htmlDoc, startExpr, finalExpr, addPos, ref htmlElement, ref finalExprPos);
        }

        /// <summary>
        /// Like the overload without addPos, but the returned text runs addPos characters past the
        /// start of finalExpr, so an addPos equal to finalExpr's length includes the closing
        /// marker. Example: in "key=abc;rest" with "key=", ";" and addPos 1 the result is "abc;".
        /// </summary>
        public static bool GetHtmlElement(string htmlDoc, string startExpr, string finalExpr, int addPos, ref string htmlElement, ref int finalExprPos)
        {
            if (htmlDoc == null || htmlDoc.Length == 0)
                return false;

            try
            {
                for (int i = 0; i < htmlDoc.Length; ++i)
                {
                    if (startExpr == null)
                    {
                        for (int j = 0; j < htmlDoc.Length; ++j)
                        {
                            // Bounding by the larger of finalExpr's length and addPos keeps the
                            // later Substring(0, j + addPos) inside the document; a match whose
                            // extension would run past the end fails instead.
                            if (j + Math.Max(finalExpr.Length, addPos) > htmlDoc.Length)
                            {
                                htmlElement = null;
                                return false;
                            }

                            if (!htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                continue;

                            htmlElement = htmlDoc.Substring(0, j + addPos);
                            finalExprPos = j;
                            return true;
                        }
                    }
                    else if (i + startExpr.Length > htmlDoc.Length)
                    {
                        htmlElement = null;
                        return false;
                    }
                    else if (htmlDoc.Substring(i, startExpr.Length).Equals(startExpr))
                    {
                        if (finalExpr != null)
                        {
                            for (int j = i + startExpr.Length; j < htmlDoc.Length; ++j)
                            {
                                if (j + Math.Max(finalExpr.Length, addPos) > htmlDoc.Length)
                                {
                                    htmlElement = null;
                                    return false;
                                }

                                if (!htmlDoc.Substring(j, finalExpr.Length).Equals(finalExpr))
                                    continue;

                                htmlElement = htmlDoc.Substring(i + startExpr.Length, j - i - startExpr.Length + addPos);
                                finalExprPos = j;
                                return true;
                            }
                        }
                        else
                        {
                            // addPos is ignored when finalExpr is null; the whole remainder is
                            // returned.
                            htmlElement = htmlDoc.Substring(i + startExpr.Length, htmlDoc.Length - i - startExpr.Length);
                            return true;
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Copies exactly keyLength characters that follow the first occurrence of startExpr, e.g.
        /// "watch?v=abc123&amp;x" with "v=" and 6 gives "abc123". Too few characters left, or a
        /// negative length, makes Substring throw and the method returns false. The result is true
        /// whenever nothing throws, including when startExpr never occurs, in which case key keeps
        /// its incoming value.
        /// </summary>
        public static bool ParseVideoKey(string videoUrl, string startExpr, int keyLength, ref string key)
        {
            if (videoUrl == null || startExpr == null)
                return false;

            try
            {
                for (int i = 0; i < videoUrl.Length; i++)
                {
                    // An occurrence must leave at least one character after startExpr to be
                    // considered.
                    if (i + startExpr.Length >= videoUrl.Length)
                        continue;

                    if (!videoUrl.Substring(i, startExpr.Length).Equals(startExpr))
                        continue;

                    key = videoUrl.Substring(i + startExpr.Length, keyLength);
                    break;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Extracts the text after the first startExpr up to the next finalExpr, or to the end of
        /// the URL when finalExpr is null. Example: "watch?v=abc&amp;t=1" with "v=" and "&amp;"
        /// gives "abc". As in GetHtmlElement only the first startExpr is used, and startExpr must
        /// be followed by at least one character or the result is false with key null.
        /// </summary>
        public static bool ParseVideoKey(string videoUrl, string startExpr, string finalExpr, ref string key)
        {
            if (videoUrl == null || startExpr == null)
                return false;

            try
            {
                for (int i = 0; i < videoUrl.Length; ++i)
                {
                    if (i + startExpr.Length >= videoUrl.Length)
                    {
                        key = null;
                        return false;
                    }

                    if (!videoUrl.Substring(i, startExpr.Length).Equals(startExpr))
                        continue;

                    if (finalExpr == null)
                    {
                        key = videoUrl.Substring(i + startExpr.Length);
                        return true;
                    }

                    for (int j = i + startExpr.Length; j < videoUrl.Length; ++j)
                    {
                        if (j + finalExpr.Length > videoUrl.Length)
                        {
                            key = null;
                            return false;
                        }

                        if (!videoUrl.Substring(j, finalExpr.Length).Equals(finalExpr))
                            continue;

                        key = videoUrl.Substring(i + startExpr.Length, j - i - startExpr.Length);
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Downloads xmlUrl, requires exactly one element named tagName, and copies each of its
        /// attributes whose name appears in attributeList into valueTable, keyed by that name.
        /// valueTable is always replaced with a fresh table, so earlier contents are dropped, and
        /// partial results stay in it when the method returns false. True means every listed name
        /// was found; a name listed twice can never reach that count.
        /// </summary>
        public static bool ParseXml(string xmlUrl, string tagName, List<string> attributeList, ref Hashtable valueTable)
        {
            if (xmlUrl == null || tagName == null || attributeList == null || attributeList.Count == 0)
                return false;

            try
            {
                valueTable = new Hashtable();

                string src = HTTPOperations.Instance.RequestSource(xmlUrl);
                StringReader strReader = new StringReader(src);
                XmlDocument xmlDoc = new XmlDocument();
                // A null resolver keeps the parser from fetching external DTDs or entities
                // referenced by the downloaded text.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strReader);
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(tagName);

                // No Document Match Tag Name
                if (xmlNodeList.Count == 0)
                    return false;

                // More than one matching element counts as failure rather than picking one.
                if (xmlNodeList.Count > 1)
                    return false;

                XmlAttributeCollection xmlAttributes = xmlNodeList[0].Attributes;

                // No Attribute Exist
                if (xmlAttributes == null || xmlAttributes.Count == 0)
                    return false;

                // The inner loop breaks after the first matching name, so one attribute adds at
                // most one entry.
                for (int i = 0; i < xmlAttributes.Count; ++i)
                {
                    for (int j = 0; j < attributeList.Count; ++j)
                    {
                        if (!xmlAttributes[i].Name.Equals(attributeList[j]))
                            continue;

                        valueTable.Add(attributeList[j], xmlAttributes[i].Value);
                        break;
                    }
                }

                // None of found
                if (valueTable == null || valueTable.Count == 0)
                    return false;

                // Not all found
                return attributeList.Count == valueTable.Count;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Fetches xmlUrl and stores the inner text of the first element for each tag name in
        /// nodeArr, keyed by that name. Unlike ParseXml, an existing valueTable is appended to: a
        /// tag name already present, or listed twice, makes Hashtable.Add throw and the method
        /// returns false, and any prior entries make the final count check fail.
        /// </summary>
        public static bool ParseXmlValues(string xmlUrl, List<string> nodeArr, ref Hashtable valueTable)
        {
            if (xmlUrl == null || nodeArr == null || nodeArr.Count == 0)
                return false;

            try
            {
                string src = HTTPOperations.Instance.RequestSource(xmlUrl);
                // Leading spaces and tabs are stripped because XmlDocument rejects any text before
                // an XML declaration.
                StringReader strReader = new StringReader(src.TrimStart(new[] { ' ', '\t' }));
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strReader);
                
                for (int i = 0; i < nodeArr.Count; ++i)
                {
                    XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(nodeArr[i]);

                    // Any tag missing from the document stops with false, leaving earlier entries
                    // in valueTable.
                    if (xmlNodeList.Count == 0)
                        return false;

                    if (valueTable == null)
                        valueTable = new Hashtable();

                    valueTable.Add(nodeArr[i], xmlNodeList[0].InnerText);
                }

                // None of found
                if (valueTable == null || valueTable.Count == 0)
                    return false;

                // Not all found
                return nodeArr.Count == valueTable.Count;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the other ParseXmlValues, but nodeNumList[i] picks which zero-based occurrence
        /// of nodeArr[i] to read; e.g. nodeArr {"title", "url"} with {0, 2} reads the first title
        /// and the third url. nodeNumList needs at least as many entries as nodeArr, or indexing
        /// throws and the result is false. This overload does not trim leading whitespace.
        /// </summary>
        public static bool ParseXmlValues(string xmlUrl, List<string> nodeArr, List<int> nodeNumList, ref Hashtable valueTable)
        {
            if (xmlUrl == null || nodeArr == null || nodeArr.Count == 0)
                return false;

            try
            {
                string src = HTTPOperations.Instance.RequestSource(xmlUrl);
                StringReader strReader = new StringReader(src);
                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(strReader);

                for (int i = 0; i < nodeArr.Count; ++i)
                {
                    XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName(nodeArr[i]);

                    // Fails when the document has too few elements of that name for the requested
                    // index.
                    if (xmlNodeList.Count <= nodeNumList[i])
                        return false;

                    if (valueTable == null)
                        valueTable = new Hashtable();

                    valueTable.Add(nodeArr[i], xmlNodeList[nodeNumList[i]].InnerText);
                }

                // None of found
                if (valueTable == null || valueTable.Count == 0)
                    return false;

                // Not all found
                return nodeArr.Count == valueTable.Count;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts text such as "3 min 20 sec" into a count of seconds and writes it back into
        /// dur: 3 * 60 + 20 gives "200". Text of the form "&lt;number&gt; sec" is handed back as
        /// its number part without conversion. Any other form, or a total of zero, returns false
        /// and leaves dur unchanged. Nothing is caught, so a null dur or non-numeric parts throw to
        /// the caller.
        /// </summary>
        public static bool ParseSec(ref string dur)
        {
            long totalSec = 0;

            if (dur.Contains("min"))
            {
                for (int i = 0; i < dur.Length; ++i)
                {
                    if (i + " min".Length > dur.Length ||
                        !dur.Substring(i, " min".Length).Equals(" min"))
                        continue;

                    // The minutes are everything before " min", so the text must begin with the
                    // number.
                    totalSec += Convert.ToInt64(dur.Substring(0, i)) * 60;

                    for (int j = i + " min".Length; j < dur.Length; ++j)
                    {
                        if (j + " sec".Length > dur.Length ||
                            !dur.Substring(j, " sec".Length).Equals(" sec"))
                            continue;

                        // Seconds start one character after " min", skipping the separating space,
                        // and end at " sec".
                        totalSec += Convert.ToInt64(dur.Substring(i + " min".Length + 1, j - (i + " min".Length + 1)));
                    }
                }
            }
            else
            {
                string[] words = dur.Split(' ');

                if (words.Length == 2 && words[1].Equals("sec"))
                {
                    dur = words[0];
                    return true;
                }
            }


            if (totalSec == 0)
                return false;

            dur = Convert.ToString(totalSec);
            return true;
        }

        /// <summary>
        /// expression packs three parts into one string: its last character is the end marker, the
        /// character before it is the expected value, and the rest is the start marker. Example:
        /// "hd=[1]" looks for the text between "hd=[" and "]" and checks that it is "1". The return
        /// value and isExist are both true only on that exact match; an expression shorter than two
        /// characters throws and returns false with isExist unchanged.
        /// </summary>
        public static bool IsExpressionExist(string htmlDocument, string expression, ref bool isExist)
        {
            if (htmlDocument == null || expression == null)
            {
                isExist = false;
                return false;
            }

            try
            {
                string foundValue = null;
                bool isSuccess = GetHtmlElement(htmlDocument, expression.Substring(0, expression.Length - 2),
                    expression.Substring(expression.Length - 1), ref foundValue);

                if (!isSuccess)
                {
                    isExist = false;
                    return false;
                }

                if (foundValue.Equals(expression.Substring(expression.Length - 2, 1)))
                {
                    isExist = true;
                    return true;
                }
            }
            catch
            {
                return false;
            }

            isExist = false;
            return false;
        }

        /// <summary>
        /// Copies every header in collection onto request. HttpWebRequest reserves names such as
        /// Accept, Content-Type and User-Agent for its own properties and throws if they are set
        /// through Headers, so those names go to the matching property and all others into Headers.
        /// Content-Length and the date headers are parsed here, so malformed values throw to the
        /// caller.
        /// </summary>
        public static void SetHeadersToWebRequest(HttpWebRequest request, WebHeaderCollection collection)
        {
            foreach (string key in collection)
            {
                switch (key)
                {
                    case "Accept":
                        request.Accept = collection[key];
                        break;
                    case "Connection":
                        request.Connection = collection[key];
                        break;
                    case "Content-Length":
                        request.ContentLength = long.Parse(collection[key]);
                        break;
                    case "Content-Type":
                        request.ContentType = collection[key];
                        break;
                    case "Date":
                        request.Date = DateTime.Parse(collection[key]);
                        break;
                    case "Expect":
                        request.Expect = collection[key];
                        break;
                    case "Host":
                        request.Host = collection[key];
                        break;
                    case "If-Modified-Since":
                        request.IfModifiedSince = DateTime.Parse(collection[key]);
                        break;
                    case "Referer":
                        request.Referer = collection[key];
                        break;
                    case "Transfer-Encoding":
                        request.TransferEncoding = collection[key];
                        break;
                    case "User-Agent":
                        request.UserAgent = collection[key];
                        break;
                    default:
                        request.Headers[key] = collection[key];
                        break;
                }
            }
        }

        /// <summary>
        /// Sets length to the Content-Length of the response for fileUrl and returns true only when
        /// it is positive; a response without that header reports -1 and so fails. Any exception
        /// resets length to 0 and returns false.
        /// </summary>
        public static bool GetFileLengthFromHttp(string fileUrl, ref long length)
        {
            if (fileUrl == null || fileUrl.Length == 0)
                return false;

            try
            {
                HttpWebRequest fileReq = HttpGen.Instance().CreateRequest(fileUrl);
                fileReq.Credentials = CredentialCache.DefaultCredentials;
                // HttpWebRequest.Timeout is in milliseconds, so 99999000 allows about 27.8 hours.
                fileReq.Timeout = 99999000;

                HttpWebResponse fileRes = HttpGen.Instance().GetResponse(fileReq);
                length = fileRes.ContentLength;
                // The body is never read; closing the response releases its connection.
                fileRes.Close();

                return length > 0;
            }
            catch
            {
                length = 0;
                return false;
            }
        }

        /// <summary>
        /// Requests bytes startPos through finalPos with an HTTP Range header and reads finalPos -
        /// startPos bytes from the body; e.g. 100 and 200 send bytes=100-200 and read up to 100
        /// bytes. BinaryReader.ReadBytes returns fewer bytes if the stream ends early. Nothing here
        /// catches exceptions, so network errors reach the caller.
        /// </summary>
        public static bool GetByteSequenceFromHttp(string fileUrl, int startPos, int finalPos, ref byte[] byteSeq)
        {
            if (startPos >= finalPos)
                return false;

            HttpWebRequest fileReq = HttpGen.Instance().CreateRequest(fileUrl);
            fileReq.AddRange(startPos, finalPos);
            fileReq.Credentials = CredentialCache.DefaultCredentials;
            fileReq.Timeout = 99999000;
            using (HttpWebResponse fileRes = HttpGen.Instance().GetResponse(fileReq))
            using (BinaryReader reader = new BinaryReader(fileRes.GetResponseStream()))
            {
                byteSeq = reader.ReadBytes(finalPos - startPos);
            }

            if (byteSeq == null)
                return false;

            return byteSeq.Length > 0;
        }

        /// <summary>
        /// Reads bytes from startPos up to but not including finalPos of a local file; e.g. 10 and
        /// 20 read bytes 10 to 19. Both positions must lie below the file length, otherwise false.
        /// FileShare.Read lets other readers open the file meanwhile. The count returned by Read is
        /// not checked, so the array always has the full requested length.
        /// </summary>
        public static bool GetByteSequenceFromFile(string filePath, int startPos, int finalPos, ref byte[] byteSeq)
        {
            if (filePath == null || filePath.Length == 0)
                return false;

            if (startPos >= finalPos)
                return false;

            try
            {
                byteSeq = null;

                FileStream infile = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);

                // Get file length
                long length = infile.Length;

                if (startPos >= length || finalPos >= length)
                {
                    infile.Close();
                    return false;
                }

                infile.Seek(startPos, SeekOrigin.Begin);
                byteSeq = new byte[finalPos - startPos];
                infile.Read(byteSeq, 0, finalPos - startPos);
                infile.Close();

                return byteSeq != null && byteSeq.Length > 0;
            }
            catch
            {
                byteSeq = null;
                return false;
            }
        }

        /// <summary>
        /// Encodes text with fromEncoding, converts those bytes to toEncoding, then decodes the
        /// result with fromEncoding again, so the returned string holds toEncoding's bytes read as
        /// fromEncoding characters rather than the original text.
        /// </summary>
        public static string ReEncode(Encoding fromEncoding, Encoding toEncoding, string text)
        {
            return fromEncoding.GetString(Encoding.Convert(fromEncoding, toEncoding, fromEncoding.GetBytes(text)));
        }

        /// <summary>
        /// Percent-escapes every byte as %XX with uppercase hex, e.g. {0x41, 0xE9} gives "%41%E9".
        /// Each byte becomes the char with the same code in 0-255, which HexEscape accepts. An
        /// empty array yields null, not an empty string.
        /// </summary>
        public static string EscapeByteArray(byte[] password1251)
        {
            string escapeStr = null;
            for (int i = 0; i < password1251.Length; ++i)
            {
                escapeStr += Uri.HexEscape(Convert.ToChar(password1251[i]));
            }
            return escapeStr;
        }

        /// <summary>
        /// Parses duration text to seconds, trying h:mm:ss, then m:ss, then a bare number. Example:
        /// "1:02:03" gives 3723, "Duration 4:05" becomes "00:4:05" and gives 245, and "90" gives
        /// 90. Text that fits none of these gives 0.
        /// </summary>
        public static long TotalSeconds(string durString)
        {
            long sec = 0;

            // The three-part pattern goes first because the two-part one would also match the
            // first two fields of an h:mm:ss value.
            Match hms = Regex.Match(durString, @"(\d+:\d+:\d+)");

            if (hms.Success)
            {
                durString = hms.Groups[1].ToString();
            }
            else
            {
                Match ms = Regex.Match(durString, @"(\d+:\d+)");
                if (ms.Success)
                {
                    durString = "00:" + ms.Groups[1];
                }
                else
                {
                    if (!long.TryParse(durString, out sec))
                    {
                        sec = 0;
                    }
                }
            }

            // A bare number that parsed to a non-zero value skips this step, since TimeSpan would
            // read "90" as 90 days; a parsed 0 falls through, and TimeSpan reads "0" as zero.
            if (sec == 0)
            {
                TimeSpan time;

                sec = !TimeSpan.TryParse(durString, out time) ? 0 : (long)time.TotalSeconds;
            }

            return sec;
        }

        /// <summary>
        /// Reads the first number in sizeText, with an optional comma as decimal separator, and
        /// scales it by 1024 * 1024 for "Mb" or by 1024 for "Kb". Example: "1,5 Mb" gives 1.5 *
        /// 1048576 = 1572864, and "300 Kb" gives 307200. The unit check is case-sensitive and "Mb"
        /// wins when both appear; text with no digits gives 0.
        /// </summary>
        public static double TotalBytes(string sizeText)
        {
            double totalBytes = 0;
            var total = Regex.Match(sizeText, @"(\d+(,\d+)?)");
            if (total.Success)
            {
                // The comma becomes a point and is parsed with the invariant culture, so the
                // result does not depend on the machine's locale; a point in the input is not
                // treated as a separator, so "1.5 Mb" reads only the 1.
                string size = total.Groups[1].ToString().Replace(",", ".");
                totalBytes = double.Parse(size, CultureInfo.InvariantCulture);
            }

            if (sizeText.Contains("Mb"))
            {
                totalBytes = totalBytes * 1024 * 1024;
            }
            else if (sizeText.Contains("Kb"))
            {
                totalBytes = totalBytes * 1024;
            }
            return totalBytes;
        }
    }
}
