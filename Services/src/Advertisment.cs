/*
 * Keeps one advertisement record in the application's configuration section, refreshes it from a
 * remote service over HTTP POST, and reports clicks back to that service. The constructor sets up
 * an optional proxy and makes sure a serial number exists before any request is made. Load and
 * Click both send that serial number as the guid form field and use the same proxy. Load
 * overwrites the stored advert, downloads its banner next to the application, saves the
 * configuration and raises AdvertismentChanged. Get only returns whatever was stored last.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using DomainModel;

namespace Services
{
    public class Advertisment
    {
        /// <summary>
        /// Raised by Load only after the new advert has been saved; if any earlier step throws, it
        /// is not raised.
        /// </summary>
        public event EventHandler AdvertismentChanged;

        private readonly MyConfigSection _config = new MyConfigSection();
        /// <summary>
        /// Stays null unless the configuration turns the proxy on, and Load and Click assign it to
        /// their WebClient only when it is set.
        /// </summary>
        private WebProxy proxy;
        public Advertisment()
        {
            if (_config.ProxySettings.UseProxy)
            {
                proxy = new WebProxy(_config.ProxySettings.HostWithPort);
                if (!string.IsNullOrEmpty(_config.ProxySettings.User))
                {
                    var domain = "";
                    var user = "";
                    // A value of the form domain\name takes the domain from the part before the
                    // backslash and the user from the part after it. Without a backslash, the
                    // whole value is the user and the domain stays empty.
                    if (_config.ProxySettings.User.Split('\\').Count() > 1)
                    {
                        user = _config.ProxySettings.User.Split('\\')[1];
                        domain = _config.ProxySettings.User.Split('\\')[0];
                    }
                    else
                    {
                        user = _config.ProxySettings.User;
                    }
                    proxy.Credentials = new NetworkCredential(
                        user,
                        _config.ProxySettings.Password, domain);
                }
            }

            // When the stored serial number's text begins with four zeros, a new random Guid
            // replaces it. The section is then saved and reloaded, so later requests send the new
            // value.
            if (_config.SerialNumber.ToString().StartsWith("0000"))
            {
                _config.SerialNumber = Guid.NewGuid();
                _config.Save();
                _config.Reload();
            }
        }

        public Advert Get()
        {
            return _config.Advertisment;
        }

        public void Load()
        {
            try
            {
                var url = new Uri("http://license.example/advert/");
                // The Guid is sent with its hyphens removed and operation=start. Click sends the
                // same guid with operation=click.
                var parameters = string.Format("guid={0}&operation={1}", _config.SerialNumber.ToString().Replace("-", string.Empty), "start");
                var client = new WebClient();
                if (proxy != null)
                {
                    client.Proxy = proxy;
                }
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;
                var xmlString = client.UploadString(url, "POST", parameters);
                // The reply is parsed as XML, and the first id, banner, text and link elements
                // found anywhere in it fill the stored advert.
                var doc = XDocument.Parse(xmlString);

                _config.Advertisment.Id = doc.Descendants("id").FirstOrDefault().Value;
                _config.Advertisment.Image = doc.Descendants("banner").FirstOrDefault().Value;
                _config.Advertisment.Text = doc.Descendants("text").FirstOrDefault().Value;
                _config.Advertisment.Url = doc.Descendants("link").FirstOrDefault().Value;

                if (!string.IsNullOrWhiteSpace(_config.Advertisment.Image))
                {

                    // The banner is saved in the application base directory as baner plus the
                    // extension after the last dot of the URL's last segment, so .../img/ad.png
                    // becomes baner.png. Image then holds that local path instead of the URL.
                    var path = AppDomain.CurrentDomain.BaseDirectory + "baner." +
                               _config.Advertisment.Image.Split('/').Last().Split('.').Last();
                    client.DownloadFile(_config.Advertisment.Image, path);
                    _config.Advertisment.Image = path;
                }
                // Saving comes after the download so that the persisted Image is the local file
                // path.
                _config.Save();

                if (AdvertismentChanged != null)
                {
                    AdvertismentChanged(this, EventArgs.Empty);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports a click with operation=click. The reply is not read, and any exception is caught
        /// and ignored.
        /// </summary>
        public void Click()
        {
            try
            {
                var url = new Uri("http://license.example/advert/");
                var parameters = string.Format("guid={0}&operation={1}", _config.SerialNumber.ToString().Replace("-", string.Empty), "click");
                var client = new WebClient();
                if (proxy != null)
                {
                    client.Proxy = proxy;
                }
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                client.Encoding = Encoding.UTF8;
                client.UploadString(url, "POST", parameters);
            }
            catch (Exception)
            {
            }
        }
    }
}
