/*
 * Parses the download location string from an update-check response into server name, port, path,
 * user name and password, exposed read-only. The constructor does all the parsing once, and any
 * field absent from the string stays empty, or 0 for the port.
 */
using System;

namespace com.garravan.Client.WebService.XmlLicenseService
{
    public class UpdateCheckDownloadUrl
    {
        private int m_nPort;
        private string m_sServerName = "";
        private string m_sPathOrFileName = "";
        private string m_sUserName = "";
        private string m_sPassword = "";

        public UpdateCheckDownloadUrl(string downloadUrl)
        {
            // Resources.sSemicolon separators are replaced with Resources.sPipe so both delimited
            // forms go through one split.
            downloadUrl = downloadUrl.Replace(Resources.sSemicolon, Resources.sPipe);

            if (downloadUrl.Contains(Resources.sPipe))
            {
                var split = downloadUrl.Split('|');

                m_sServerName = split[0];
                // TryParse leaves m_nPort at 0 when the second field is not a number, which leads
                // to the prefix-based default below.
                int.TryParse(split[1], out m_nPort);

                // Port 0 is taken from the server name's prefix (sHttp gives 80, sHttps 443,
                // sFtpPrefix 21), tested in that order; with no matching prefix it stays 0.
                if (m_nPort == 0)
                {
                    if (m_sServerName.StartsWith(Resources.sHttp, StringComparison.OrdinalIgnoreCase))
                    {
                        m_nPort = 80;
                    }
                    else if (m_sServerName.StartsWith(Resources.sHttps, StringComparison.OrdinalIgnoreCase))
                    {
                        m_nPort = 443;
                    }
                    else if (m_sServerName.StartsWith(Resources.sFtpPrefix, StringComparison.OrdinalIgnoreCase))
                    {
                        m_nPort = 21;
                    }
                }

                // Fields three to five are optional; for example "srv|8080|file|user" gives port
                // 8080, path "file", user name "user" and an empty password.
                if (split.Length >= 3) m_sPathOrFileName = split[2];
                if (split.Length >= 4) m_sUserName = split[3];
                if (split.Length >= 5) m_sPassword = split[4];
            }
            else
            {
                // With no delimiter the whole string is the server name and the port stays 0.
                m_sServerName = downloadUrl;
            }
        }

        public string ServerName
        {
            get
            {
                return m_sServerName;
            }
        }

        public int Port
        {
            get
            {
                return m_nPort;
            }
        }

        public string PathOrFileName
        {
            get
            {
                return m_sPathOrFileName;
            }
        }

        public string UserName
        {
            get
            {
                return m_sUserName;
            }
        }

        public string Password
        {
            get
            {
                return m_sPassword;
            }
        }
    }
}
