using System;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using System.Xml;
using System.IO;

namespace Inventory.Common.Update
{
    /// <summary>
    /// Exposes methods to notify programs when new updates are available.
    /// </summary>
    public sealed class UpdateNotifier
    {
        /// <summary>
        /// Caches the first version read successfully; it is only assigned inside GetServerVersion
        /// while holding _serverVersionLock.
        /// </summary>
        private Version _serverVersion;
        /// <summary>
        /// Serializes option refreshes with version fetches, so Proxy and _proxyServerError are not
        /// changed halfway through a request.
        /// </summary>
        private object _serverVersionLock;
        private bool _proxyServerError;

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateNotifier"/> class.
        /// </summary>
        /// <param name="addressWithVersion">The address with version.</param>
        /// <param name="clientVersion">The version of the program.</param>
        public UpdateNotifier(Uri addressWithVersion, Version clientVersion)
        {
            AddressWithVersion = addressWithVersion;
            ClientVersion = clientVersion;
            // Must exist before RefreshProgramOptions runs, because that method locks on it; the
            // three-argument constructor relies on this constructor running first.
            _serverVersionLock = new Object();
        }
        public UpdateNotifier(Uri addressWithVersion, Version clientVersion, PrimaryProgramOptions programOptions) :
            this(addressWithVersion, clientVersion)
        {
            RefreshProgramOptions(programOptions);
        }

        //Sets IWebProxy using the supplied program options.
        public void RefreshProgramOptions(PrimaryProgramOptions programOptions)
        {
            // Shares the fetch lock, so a refresh waits for any fetch in progress, which can take
            // up to the request timeout.
            lock (_serverVersionLock)
            {
                // Each refresh starts from the new options: with the proxy turned off, requests go
                // direct again, and a corrected address clears an earlier error.
                this._proxyServerError = false;
                this.Proxy = null;
                if (programOptions.UseProxyServer)
                {
                    try
                    {
                        this.Proxy = new WebProxy(programOptions.ProxyAddress, programOptions.ProxyPort);
                    }
                    catch (UriFormatException)
                    {
                        // Until the next refresh, every GetServerVersion call on this instance
                        // returns null without making a request.
                        this._proxyServerError = true;
                    }
                }
            }
        }
        /// <summary>
        /// Gets the address to fetch the version of the program being updated.
        /// </summary>
        /// <value>The address with version.</value>
        public Uri AddressWithVersion { get; private set; }

        /// <summary>
        /// Gets the client version of the program to check against.
        /// </summary>
        /// <value>The version of the client.</value>
        public Version ClientVersion { get; private set; }

        /// <summary>
        /// Gets or sets the IWebProxy object to use when fetching the program version.
        /// </summary>
        /// <value>The proxy to use when fetching the program version.</value>
        public IWebProxy Proxy { get; set; }

        /// <summary>
        /// Gets the server version if it located the version. If the version is not located it returns null.
        /// This method does not wrap any exceptions thrown. The client may only wish to throw these exceptions if they
        /// are working on a worker thread and can ignore the exception. However by throwing the exceptions and catching
        /// them on a worker thread the GUI will not be blocked if this takes too long.
        /// </summary>
        public async Task<Version> GetServerVersionAsync()
        {
            //use task for easy thread management since we want to fetch in the background and existing threads almost always have
            //something going on already.
            return await Task.Run(() =>
                {
                    // Runs the blocking request on a thread-pool thread; any exception the catches
                    // below do not handle comes back to the caller through the awaited task.
                    return GetServerVersion();
                });
        }

        private static Version GetServerVersion(UpdateNotifier notifier)
        {
            return notifier.GetServerVersion();
        }

        public Version GetServerVersion()
        {
            Version retVal = null;
            // The lock is held for the whole network call, so concurrent callers queue up behind
            // one request and then read the cached result.
            lock (_serverVersionLock)
            {
                //if the user inserted a malformed url for the proxy server
                if (_proxyServerError)
                {
                    return retVal;
                }
                // A failed fetch leaves the cache null, so the next call tries the server again;
                // only a success is cached.
                if (_serverVersion == null)
                {
                    Stream receiveStream = null; //make sure it's allways defined.
                    try
                    {
                        WebRequest request = WebRequest.Create(AddressWithVersion);
                        request.Proxy = this.Proxy;
                        // The timeout is in milliseconds; 5000 means one request waits at most
                        // about five seconds for a response.
                        request.Timeout = 5000; // 5 second timeout
                        receiveStream = request.GetResponse().GetResponseStream();

                        using (XmlReader reader = XmlReader.Create(receiveStream, new XmlReaderSettings { CloseInput = true }))
                        {
                            // Set to null so the finally block does not dispose the stream a
                            // second time after the reader has taken it.
                            receiveStream = null; //has been disposed by the reader at this point.
                            //start reading the elements of the xml
                            reader.ReadStartElement("version");

                            //set the server version since it worked
                            _serverVersion = new Version(reader.Value);
                            retVal = _serverVersion;
                        }
                    }
                    catch (WebException)
                    {
                        //nothing to do if the host is not available
                    }
                    catch (SecurityException)
                    {
                        //nothing to do if they do not have access
                    }
                    catch (XmlException)
                    {
                        //nothing to do if we can't process the xml
                    }
                    catch (ArgumentException)
                    {
                        //nothing to do if the version in the XML does not match what we expect 
                    }
                    catch (OverflowException)
                    {
                        //self explanitory
                    }
                    catch (FormatException)
                    {
                        //as well
                    }
                    finally
                    {
                        // Only non-null when the failure happened before the reader took ownership
                        // of the stream.
                        if (receiveStream != null)
                        {
                            receiveStream.Dispose(); //in case we hit an error somewhere.
                            receiveStream = null;
                        }
                    }
                }
                else
                {
                    //clone the server version to prevent the value being changed.
                    retVal = _serverVersion.Clone() as Version;
                }
            }
            return retVal;
        }
    }
}
