/*
 * Activates or surrenders a product licence against a licensing web service, reporting each step
 * as text through optional IProgress callbacks instead of throwing. Both public entry points run
 * on the thread pool and follow the same path: Login posts the product key and stores a session id
 * and registration requirement, RegisterCustomer runs when registration is mandatory, and Update
 * validates the key's entitlements, posts a C2V in an activation XML and applies the returned V2C
 * through Native.Update. The session id that Login stores is sent as a cookie by SendRequest on
 * every later call, so Login must succeed first. Any acknowledgement from Native.Update is written
 * to the caller's stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Linq;
using System.Globalization;
using System.Collections.Generic;

namespace Qualefen.SoftwareLicensing
{
    public sealed class Activation
    {
        /// <summary>
        /// The numeric values match the integer that Login parses from the server's regRequired
        /// element; any other number is still cast and falls into the default switch branch.
        /// </summary>
        enum RegistrationRequirement
        {
            NotRequired = 1,
            Desired = 2,
            Mandatory = 3
        }

        /// <summary>
        /// Null until Login succeeds; once set, SendRequest adds it to every request as the
        /// JSESSIONID cookie.
        /// </summary>
        string m_jSessionId;
        readonly string m_productKey;
        /// <summary>
        /// Request paths are appended to this by plain string concatenation, so the setting must
        /// end where a relative path such as loginByProductKey.ws can follow directly.
        /// </summary>
        readonly string m_url = Properties.Settings.Default.ServerUrl;
        /// <summary>
        /// Owned by the caller and may be null. Update wraps it in a StreamWriter whose disposal
        /// also closes it, so after the first acknowledgement it can't be written again.
        /// </summary>
        readonly Stream m_acknowledgementStore;

        /// <summary>
        /// Stays NotRequired until Login reads a value from the server.
        /// </summary>
        RegistrationRequirement m_registrationRequirement = RegistrationRequirement.NotRequired;

        const string s_httpMethodGet = "GET";
        const string s_httpMethodPost = "POST";
        const string s_httpMethodPut = "PUT";
        const string s_defaultContentType = "application/x-www-form-urlencoded";
        const string s_xmlContentType = "application/xml";

        /// <summary>
        /// Returned by GetUnusedActivations when the count can't be read; kept apart from 0, which
        /// Update treats as all activations used.
        /// </summary>
        const int s_unusedActivationUnknown = -1;
        const int s_maxCommentLength = 510;
        /// <summary>
        /// The machine and user comment is placed in the activation XML without escaping, so these
        /// characters are replaced with underscores first.
        /// </summary>
        readonly static char[] s_invalidXmlChars = new char[]{'<', '>', '"', '\'', '&'};

        readonly IProgress<string> m_progress;
        readonly IProgress<string> m_keyError;

        /// <summary>
        /// The stream and both callbacks may be null; writes and reports are then skipped. An empty
        /// product key is only detected when an operation runs.
        /// </summary>
        public Activation(string productKey, Stream acknowledgementStore, IProgress<string> progress, IProgress<string> keyError)
        {
            m_productKey = productKey;
            m_acknowledgementStore = acknowledgementStore;
            m_progress = progress;
            m_keyError = keyError;
        }

        /// <summary>
        /// Read by GenerateCustomerXml, and only when the server makes registration mandatory, so
        /// set them before starting an activation.
        /// </summary>
        public string EmailAddress { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }

        public Task<bool> ActivateProductAsync(CancellationToken cancellationToken)
        {
            // The token cancels the task only if it has not started; once running, it is checked
            // between login, registration and activation, and a request already sent is not
            // aborted.
            return Task.Run(() => ActivateProduct(cancellationToken), cancellationToken);
        }

        /// <summary>
        /// The id names the existing container whose update information is sent and whose products
        /// are checked against the server's.
        /// </summary>
        public Task<bool> SurrenderProductAsync(string id, CancellationToken cancellationToken)
        {
            return Task.Run(() => SurrenderProduct(id, cancellationToken), cancellationToken);
        }

        /// <summary>
        /// Stops at the first failed step and returns false; every failure has been reported
        /// through the callbacks by the method that found it.
        /// </summary>
        bool ActivateProduct(CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(m_productKey))
            {
                ReportKeyError(LicensingResources.NoProductKey);
                return false;
            }

            if (string.IsNullOrEmpty(m_url))
            {
                ReportProgress(LicensingResources.UrlNull);
                return false;
            }

            bool success = false;
            if (Login())
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    switch (m_registrationRequirement)
                    {
                        case RegistrationRequirement.Mandatory:
                            ReportProgress(LicensingResources.RegistrationRequired);
                            success = RegisterCustomer();
                            break;

                        case RegistrationRequirement.Desired:
                            ReportProgress(LicensingResources.RegistrationDesired);
                            success = true;
                            break;

                        case RegistrationRequirement.NotRequired:
                            ReportProgress(LicensingResources.RegistrationNotRequired);
                            success = true;
                            break;

                        // A registration value outside 1 to 3 leaves success false, so no
                        // activation is attempted.
                        default:
                            ReportProgress(LicensingResources.RegistrationUnknown);
                            break;
                    }
                }
                // Cancellation is checked again here because registration may have taken a server
                // round trip.
                if (success && !cancellationToken.IsCancellationRequested)
                {
                    success = Activate();
                }
            }

            return success;
        }

        /// <summary>
        /// Same login and registration steps as ActivateProduct, ending in Surrender with the
        /// container id instead of Activate.
        /// </summary>
        bool SurrenderProduct(string id, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(m_productKey))
            {
                ReportKeyError(LicensingResources.NoProductKey);
                return false;
            }

            if (string.IsNullOrEmpty(m_url))
            {
                ReportProgress(LicensingResources.UrlNull);
                return false;
            }

            bool success = false;
            if (Login())
            {
                if (!cancellationToken.IsCancellationRequested)
                {
                    switch (m_registrationRequirement)
                    {
                        case RegistrationRequirement.Mandatory:
                            ReportProgress(LicensingResources.RegistrationRequired);
                            success = RegisterCustomer();
                            break;

                        case RegistrationRequirement.Desired:
                            ReportProgress(LicensingResources.RegistrationDesired);
                            success = true;
                            break;

                        case RegistrationRequirement.NotRequired:
                            ReportProgress(LicensingResources.RegistrationNotRequired);
                            success = true;
                            break;

                        default:
                            ReportProgress(LicensingResources.RegistrationUnknown);
                            break;
                    }
                }
                if (success && !cancellationToken.IsCancellationRequested)
                {
                    success = Surrender(id);
                }
            }

            return success;
        }

        /// <summary>
        /// Parses the body as XML and disposes the response stream, so it can be called once per
        /// response; malformed XML gives false instead of throwing.
        /// </summary>
        static bool TryGetXmlResponse(HttpWebResponse response, out XDocument xDoc)
        {
            xDoc = null;
            using (Stream stream = response.GetResponseStream())
            {
                try
                {
                    new StreamReader(stream, Encoding.Default);
                    xDoc = XDocument.Load(stream);
                }
                catch (XmlException)
                {
                }
            }

            return (xDoc != null);
        }

        /// <summary>
        /// Succeeds only with HTTP 200, a stat element equal to ok and a non-empty sessionId; each
        /// other outcome reports its own message.
        /// </summary>
        bool Login()
        {
            bool success = false;
            ReportProgress(LicensingResources.LoggingIn);

            // Log in.
            string content = "productKey=" + m_productKey;
            string errorMessage;
            using (HttpWebResponse response = SendRequest("loginByProductKey.ws", s_httpMethodPost,
                Encoding.Default.GetBytes(content), s_defaultContentType, out errorMessage))
            {
                // A null response means SendRequest found no HTTP response and has already
                // reported why, so nothing more is said here.
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        XDocument xDoc;
                        if (TryGetXmlResponse(response, out xDoc))
                        {
                            XElement stat = xDoc.Descendants("stat").SingleOrDefault();
                            if ((stat != null) && (stat.Value == "ok"))
                            {
                                // Get session ID and registration requirement.
                                XElement sessionId = xDoc.Descendants("sessionId").SingleOrDefault();
                                m_jSessionId = (sessionId != null ? sessionId.Value : null);

                                if (!string.IsNullOrEmpty(m_jSessionId))
                                {
                                    XElement regRequired = xDoc.Descendants("regRequired").Single();
                                    if ((regRequired != null) && !string.IsNullOrEmpty(regRequired.Value))
                                    {
                                        // For example "3" becomes Mandatory. A non-numeric value
                                        // makes int.Parse throw, which ends the task with that
                                        // exception.
                                        m_registrationRequirement = (RegistrationRequirement)int.Parse(regRequired.Value, CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        // A missing or empty value means no registration step.
                                        m_registrationRequirement = RegistrationRequirement.NotRequired;
                                    }

                                    ReportProgress(LicensingResources.LoggedInSuccess);
                                    success = true;
                                }
                                else
                                {
                                    ReportProgress(LicensingResources.SentinelErrorNoSession);
                                }
                            }
                            else
                            {
                                ReportProgress(string.Format(CultureInfo.InvariantCulture, LicensingResources.LoginErrorWithCode,
                                    ((stat != null) ? stat.Value : LicensingResources.UnknownErrorCode)));
                            }
                        }
                        else
                        {
                            ReportProgress(LicensingResources.InvalidServerResponse);
                        }
                    }
                    else
                    {
                        // A non-OK response is reported both as a key error and as progress, using
                        // the server's text when SendRequest captured any.
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            errorMessage = string.Format(CultureInfo.InvariantCulture, LicensingResources.LoginFailedX, errorMessage);
                        }
                        else
                        {
                            errorMessage = LicensingResources.LoginFailed;
                        }
                        ReportKeyError(errorMessage);
                        ReportProgress(errorMessage);
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Sends the customer XML with PUT to customer.ws; only HTTP 200 counts as success.
        /// </summary>
        bool RegisterCustomer()
        {
            bool success = false;

            // Generate the customer XML.
            string content = GenerateCustomerXml();
            // An empty result means a contact field was missing, and GenerateCustomerXml has
            // already reported which one.
            if (!string.IsNullOrEmpty(content))
            {
                string errorMessage;
                using (HttpWebResponse response = SendRequest("customer.ws", s_httpMethodPut,
                    Encoding.Unicode.GetBytes(content), s_defaultContentType, out errorMessage))
                {
                    if (response != null)
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            success = true;
                            ReportProgress(LicensingResources.RegistrationSuccess);
                        }
                        else
                        {
                            string message = ((!string.IsNullOrEmpty(errorMessage))
                                ? string.Format(CultureInfo.InvariantCulture, LicensingResources.RegistrationFailedX, errorMessage)
                                : LicensingResources.RegistrationFailed);
                            ReportProgress(message);
                        }
                    }
                    else
                    {
                        ReportProgress(LicensingResources.RegistrationFailed);
                    }
                }
            }
            else
            {
                ReportProgress(LicensingResources.RegistrationError);
            }

            return success;
        }

        /// <summary>
        /// Passes no container id, so ValidateEntitlementUpdate treats the key as an initial
        /// activation.
        /// </summary>
        bool Activate()
        {
            return Update(GetFingerprint());
        }

        /// <summary>
        /// Passing the id makes ValidateEntitlementUpdate check that the key's products already
        /// exist in that container.
        /// </summary>
        bool Surrender(string id)
        {
            return Update(GetUpdateInformation(id), id);
        }

        /// <summary>
        /// An empty c2v returns false without a message, because GetFingerprint or
        /// GetUpdateInformation has already reported the failure.
        /// </summary>
        bool Update(string c2v, string containerId = null)
        {
            bool success = false;

            if (!string.IsNullOrEmpty(c2v))
            {
                if (ValidateEntitlementUpdate(containerId))
                {
                    string content = GenerateActivationRequest(c2v);
                    string errorMessage;
                    // Posts to productKey/{key}/activation.ws; the body is UTF-8 to match the
                    // declaration in the generated XML.
                    using (HttpWebResponse response = SendRequest("productKey/" + m_productKey + "/activation.ws",
                        s_httpMethodPost, Encoding.UTF8.GetBytes(content), s_xmlContentType, out errorMessage))
                    {
                        if (response != null)
                        {
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                XDocument xDoc;
                                if (TryGetXmlResponse(response, out xDoc))
                                {
                                    XElement element = xDoc.Descendants("activationString").SingleOrDefault();
                                    if (element != null)
                                    {
                                        // The V2C text arrives entity-encoded inside
                                        // activationString and is decoded before Native.Update
                                        // gets it.
                                        string v2c = HttpUtility.HtmlDecode(element.Value);
                                        try
                                        {
                                            string acknowledgement = Native.Update(v2c);

                                            // Set only after Native.Update returns, so a
                                            // LicensingException leaves it false; an IOException
                                            // while saving the acknowledgement below is reported
                                            // but leaves it true.
                                            success = true;

                                            if (!string.IsNullOrEmpty(acknowledgement))
                                            {
                                                if (m_acknowledgementStore != null)
                                                {
                                                    // Disposing the writer flushes the acknowledgement
                                                    // and closes the caller's stream.
                                                    using (StreamWriter writer = new StreamWriter(m_acknowledgementStore))
                                                    {
                                                        writer.Write(acknowledgement);
                                                    }
                                                }
                                            }

                                            ReportProgress(LicensingResources.ActivationSuccess);
                                        }
                                        catch (LicensingException applyException)
                                        {
                                            ReportProgress(string.Format(CultureInfo.InvariantCulture,
                                                LicensingResources.ActivationErrorUpdateFailed, applyException.Status));
                                        }
                                        catch (IOException)
                                        {
                                            ReportProgress(LicensingResources.UpdateAcknowledgementSaveFailed);
                                        }
                                    }
                                    else
                                    {
                                        ReportProgress(LicensingResources.ActivationErrorNoV2C);
                                    }
                                }
                                else
                                {
                                    ReportProgress(LicensingResources.InvalidServerResponse);
                                }
                            }
                            else if (response.StatusCode == HttpStatusCode.BadRequest)
                            {
                                if (GetUnusedActivations() == 0)
                                {
                                    ReportProgress(LicensingResources.ActivationErrorActivationsUsed);
                                }
                                else
                                {
                                    string message = ((!string.IsNullOrEmpty(errorMessage))
                                        ? string.Format(CultureInfo.InvariantCulture, LicensingResources.ActivationErrorX, errorMessage)
                                        : LicensingResources.ActivationErrorUnknown);
                                    ReportProgress(message);
                                }
                            }
                        }
                        else
                        {
                            ReportProgress(LicensingResources.ActivationErrorUnknown);
                        }
                    }
                }
            }

            return success;
        }

        /// <summary>
        /// Returns false only when the server reply is not OK or missing, or when a
        /// cancellation-type product conflicts with the operation; it starts true, so a reply
        /// without such products passes.
        /// </summary>
        bool ValidateEntitlementUpdate(string containerId)
        {
            bool success = true;
            string errorMessage;
            using (HttpWebResponse response = SendRequest("productKey/" + m_productKey + ".ws",
                s_httpMethodGet, null, s_defaultContentType, out errorMessage))
            {
                if (response != null)
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        XDocument xDoc;
                        if (TryGetXmlResponse(response, out xDoc))
                        {
                            List<string> productIdsFromServer = new List<string>();
                            IEnumerable<XElement> productInfoElements = xDoc.Descendants("productInfo");
                            foreach (XElement element in productInfoElements)
                            {
                                XAttribute typeAttribute = element.Attribute("type");
                                // Only productInfo entries whose type is CANCELLATION in any
                                // letter case are collected, by their productIdentifier attribute.
                                if (typeAttribute != null && typeAttribute.Value.ToUpperInvariant() == "CANCELLATION")
                                {
                                    XAttribute productIdAttribute = element.Attribute("productIdentifier");
                                    if (productIdAttribute != null)
                                    {
                                        productIdsFromServer.Add(productIdAttribute.Value);
                                    }
                                }
                            }
                            // We are activating from a c2v request
                            if (string.IsNullOrEmpty(containerId))
                            {
                                // We should not be able to activate an update product key, only initial activations
                                if (productIdsFromServer.Any())
                                {
                                    ReportProgress(LicensingResources.Error_ActivationProductKeyIsUpdate);
                                    success = false;
                                }
                            }
                            // We are activating from a v2c update file
                            // We should not be able to activate a product key we have no existing product for
                            // We check to see if all the products on the server are in the existing container
                            else
                            {
                                var productIdInContainer = ServerEntitlements.GetProductIdForContainer(containerId);
                                // Every collected id must be in the container: server ids A and B
                                // with a container holding only A fails on B.
                                if (productIdsFromServer.Any(pid => !productIdInContainer.Contains(pid)))
                                {
                                    ReportProgress(LicensingResources.Error_ActivationProductKeyMismatch);
                                    success = false;
                                }
                            }
                        }
                        else
                        {
                            ReportProgress(LicensingResources.InvalidServerResponse);
                        }
                    }
                    else
                    {
                        ReportProgress(string.IsNullOrEmpty(errorMessage)
                            ? LicensingResources.ConnectionFailed
                            : string.Format(CultureInfo.InvariantCulture, LicensingResources.ConnectionFailedX, errorMessage));
                        success = false;
                    }
                }
                else
                {
                    ReportProgress(LicensingResources.ConnectionFailed);
                    success = false;
                }
            }
            return success;
        }

        /// <summary>
        /// Reads the available element from the product key's details; any failed request,
        /// unparsable XML or non-integer value gives the unknown value.
        /// </summary>
        int GetUnusedActivations()
        {
            int unusedActivations = s_unusedActivationUnknown;
            string errorMessage;
            using (HttpWebResponse response = SendRequest("productKey/" + m_productKey + ".ws",
                s_httpMethodGet, null, s_defaultContentType, out errorMessage))
            {
                XDocument xDoc;
                if ((response != null) &&
                    (response.StatusCode == HttpStatusCode.OK) &&
                    TryGetXmlResponse(response, out xDoc))
                {
                    XElement element = xDoc.Descendants("available").SingleOrDefault();
                    int count;
                    if ((element != null) && int.TryParse(element.Value, out count))
                    {
                        unusedActivations = count;
                    }
                }
            }

            return unusedActivations;
        }

        /// <summary>
        /// Returns the response, or the error response carried by a WebException so callers can
        /// read its StatusCode, or null when none arrived. Callers dispose it. errorMessage stays
        /// empty except on the default error branch.
        /// </summary>
        HttpWebResponse SendRequest(string uri, string method, byte[] content, string contentType, out string errorMessage)
        {
            HttpWebResponse response = null;
            errorMessage = string.Empty;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(m_url + uri));
            request.UserAgent = "Qualefen Software Licensing";
            request.Method = method;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.Accept = "application/vnd.ems.v12";
            request.ContentType = contentType;
            if (!string.IsNullOrEmpty(m_jSessionId))
            {
                // Before Login succeeds no cookie is sent, which is the case for the login request
                // itself.
                request.Headers["Cookie"] = "JSESSIONID=" + m_jSessionId;
            }

            try
            {
                // GET requests pass null content, so no request body is opened.
                if (content != null)
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(content, 0, content.Length);
                    }
                }

                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException e)
            {
                response = (HttpWebResponse)e.Response;

                switch (e.Status)
                {
                    // On these statuses errorMessage stays empty, so callers fall back to their
                    // generic messages.
                    case WebExceptionStatus.NameResolutionFailure:
                        ReportProgress(LicensingResources.ConnectionFailed);
                        break;

                    case WebExceptionStatus.Timeout:
                        ReportProgress(LicensingResources.ConnectionTimeout);
                        break;

                    default:
                        if (response != null)
                        {
                            Encoding encoding = Encoding.GetEncoding(response.CharacterSet);
                            using (Stream stream = response.GetResponseStream())
                            {
                                using (StreamReader reader = new StreamReader(stream, encoding))
                                {
                                    errorMessage = reader.ReadToEnd();
                                    // A single pass turns each pair of spaces into one, so four
                                    // spaces become two.
                                    errorMessage = errorMessage.Replace("  ", " ");
                                }
                            }
                        }

                        if (string.IsNullOrEmpty(errorMessage))
                        {
                            // When the body gave no text, the exception's own message is used.
                            errorMessage = e.Message;
                        }

                        ReportProgress(string.Format(CultureInfo.InvariantCulture, LicensingResources.SentinelErrorWithException, errorMessage));
                        break;
                }
            }

            return response;
        }

        /// <summary>
        /// Checks email, first name and last name in that order and returns an empty string at the
        /// first missing one. The email is entity-escaped, and the names go into CDATA sections
        /// through EscapeCData.
        /// </summary>
        string GenerateCustomerXml()
        {
            if (string.IsNullOrEmpty(EmailAddress))
            {
                ReportProgress(LicensingResources.RegistrationNoEmail);
                return string.Empty;
            }

            if (string.IsNullOrEmpty(FirstName))
            {
                ReportProgress(LicensingResources.RegistrationNoFirstName);
                return string.Empty;
            }

            if (string.IsNullOrEmpty(LastName))
            {
                ReportProgress(LicensingResources.RegistrationNoSurname);
                return string.Empty;
            }

            return  "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n" +
                    "<customer xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"\n" +
                    "\txsi:noNamespaceSchemaLocation=\"../xsd/customer.xsd\">\n" +

                    "\t<type>ind</type>\n" +
                    "\t<name></name>\n" +
                    "\t<enabled>true</enabled>\n" +
                    "\t<description></description>\n" +
                    "\t<crmId></crmId>\n" +
                    "\t<refId></refId>\n" +
                    "\t<phone></phone>\n" +
                    "\t<fax></fax>\n" +
                    
                    "\t<addresses>\n" +
                    "\t\t<shippingSameAsBilling>true</shippingSameAsBilling>\n" +
                    "\t\t<address>\n" +
                    "\t\t\t<type>billing</type>\n" +
                    "\t\t\t<street></street>\n" +
                    "\t\t\t<city></city>\n" +
                    "\t\t\t<state></state>\n" +
                    "\t\t\t<country></country>\n" +
                    "\t\t\t<zip></zip>\n" +
                    "\t\t</address>\n" +
                    "\t</addresses>\n" +
                    
                    "\t<defaultContact>\n" +
                    "\t\t<emailId>" + SecurityElement.Escape(EmailAddress) + "</emailId>\n" +
                    "\t\t<firstName><![CDATA[" + EscapeCData(FirstName) + "]]></firstName>\n" +
                    "\t\t<middleName></middleName>\n" +
                    "\t\t<lastName><![CDATA[" + EscapeCData(LastName) + "]]></lastName>\n" +
                    "\t\t<locale></locale>\n" +
                    "\t</defaultContact>\n" +
                    "</customer>\n";
        }

        static string EscapeCData(string value)
        {
            // Splits any ]]> across two CDATA sections: a]]>b becomes a]]]]><![CDATA[>b, which an
            // XML parser reads back as a]]>b.
            return value.Replace("]]>", "]]]]><![CDATA[>");
        }

        /// <summary>
        /// The comment is the machine name, " by " and the user name, with XML special characters
        /// replaced by underscores and cut to 510 characters; a machine called PC&lt;1&gt; gives
        /// PC_1_. It stays Unknown if an IOException occurs. The c2v text is put into a CDATA
        /// section unchanged.
        /// </summary>
        static string GenerateActivationRequest(string c2v)
        {
            string comment = "Unknown";
            try
            {
                StringBuilder realComment = new StringBuilder(Environment.MachineName + " by " + Environment.UserName);
                foreach (char character in s_invalidXmlChars)
                {
                    realComment.Replace(character, '_');
                }

                if (realComment.Length > s_maxCommentLength)
                {
                    comment = realComment.ToString(0, s_maxCommentLength);
                }
                else
                {
                    comment = realComment.ToString();
                }
            }
            catch (IOException)
            {
                // Activate was still OK; we just don't know what the name of the machine is.
            }

            return  "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\n" +
                    "<activation>\n" +
                    "\t<activationInput>\n" +
                    "\t\t<activationAttribute>\n" +
                    "\t\t\t<attributeName>C2V</attributeName>\n" +
                    "\t\t\t<attributeValue><![CDATA[" + c2v + "]]></attributeValue>\n" +
                    "\t\t</activationAttribute>\n" +
                    "\t\t<comments>" + comment + "</comments>\n" +
                    "</activationInput>\n" +
                    "</activation>\n";
        }

        string GetFingerprint()
        {
            // Returns null after reporting the status when the native call throws, and Update then
            // stops.
            string c2v = null;
            try
            {
                c2v = (Native.GetFingerprint());
                ReportProgress(LicensingResources.C2VSuccess);
            }
            catch (LicensingException e)
            {
                ReportProgress(string.Format(
                    CultureInfo.InvariantCulture, LicensingResources.C2VFailed, e.Status));
            }

            return c2v;
        }


        string GetUpdateInformation(string id)
        {
            // Same as GetFingerprint, but the C2V describes the container named by id.
            string c2v = null;
            try
            {
                c2v = (Native.GetUpdateInformation(id));
                ReportProgress(LicensingResources.C2VSuccess);
            }
            catch (LicensingException e)
            {
                ReportProgress(string.Format(
                    CultureInfo.InvariantCulture, LicensingResources.C2VFailed, e.Status));
            }

            return c2v;
        }

        void ReportProgress(string message)
        {
            // A null callback makes reporting a no-op, so the activation logic never needs its own
            // null checks.
            if (m_progress != null)
            {
                m_progress.Report(message);
            }
        }

        void ReportKeyError(string status)
        {
            if (m_keyError != null)
            {
                m_keyError.Report(status);
            }
        }
    }
}
