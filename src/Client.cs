/*
 * Turns data fetched from the Cisco services into flat XML record sets for customers, devices,
 * rate plans, data, SMS, voice and SIM cards. Every public method that builds XML follows the same
 * path: it creates an IManXmlDocument with one records root, fetches a list, calls per-item detail
 * services, and appends one record element per qualifying item. The services are created lazily
 * and all share one CiscoHttpClient, which the Client owns and releases in Dispose. Each async
 * service call is waited on with .Result, so every method here blocks its caller until the remote
 * calls finish.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ObviNo.Connectors45.Cisco.Entities;
using ObviNo.Connectors45.Cisco.Services;
using Realisable.Utils.DTO;

namespace ObviNo.Connectors45.Cisco
{
    /// <summary>
    /// Synchronous facade over the service classes, holding the shared HTTP client, the lazily
    /// built services and a per-instance rate plan cache; dispose it to release the HTTP client.
    /// </summary>
    public class Client : IDisposable
    {
        #region Private Properties
        /// <summary>
        /// Created once in the constructor and passed to every service, so all requests go through
        /// one connection object; Dispose(true) disposes it, and nothing else here does.
        /// </summary>
        private readonly CiscoHttpClient _httpClient;
        /// <summary>
        /// Each service field stays null until its public property is first read, so a client that
        /// only builds rate plan XML never creates the device or user services.
        /// </summary>
        private CustomerService _customerService;
        private DeviceService _deviceService;
        private DeviceUsageByZoneService _deviceUsageByZoneService;
        private RatePlanService _ratePlanService;
        private SessionService _sessionService;
        private UsageService _usageService;
        private UserService _userService;

        /// <summary>
        /// Cache behind RatePlansList, filled on first read and never refreshed or cleared, so rate
        /// plan changes made after the first lookup are not seen by this instance.
        /// </summary>
        private List<RatePlan> _ratePlans;
        #endregion

        #region Public Services

        /// <summary>
        /// The ?? pattern creates the service on first access and returns the same instance
        /// afterwards; it is not synchronized, so two threads reading at once may each create one.
        /// </summary>
        public CustomerService Customers => _customerService ?? (_customerService = new CustomerService(_httpClient));
        public DeviceService Devices => _deviceService ?? (_deviceService = new DeviceService(_httpClient));
        public DeviceUsageByZoneService DeviceUsageByZone => _deviceUsageByZoneService ?? (_deviceUsageByZoneService = new DeviceUsageByZoneService(_httpClient));
        public RatePlanService RatePlans => _ratePlanService ?? (_ratePlanService = new RatePlanService(_httpClient));
        public SessionService Sessions => _sessionService ?? (_sessionService = new SessionService(_httpClient));
        public UsageService Usage => _usageService ?? (_usageService = new UsageService(_httpClient));
        public UserService Users => _userService ?? (_userService = new UserService(_httpClient));
        /// <summary>
        /// Blocks on the first read to load every rate plan, then serves GetRatePlan from memory;
        /// GetAllRatePlans below fetches again and does not fill or use this cache.
        /// </summary>
        public List<RatePlan> RatePlansList => _ratePlans ?? (_ratePlans = RatePlans.GetAllRatePlansAsync().Result);


        #endregion

        /// <summary>
        /// The connector settings go straight into CiscoHttpClient; no request is sent until a
        /// service is used.
        /// </summary>
        public Client(SystemConnectorDTO system)
        {
            TraceWriter.Info("Client()");
            _httpClient = new CiscoHttpClient(system);
        }

        #region IDisposable Implementation
        /// <summary>
        /// Guards Dispose(bool) so a second Dispose call, or the finalizer after an explicit
        /// Dispose, does nothing.
        /// </summary>
        private bool disposed = false;

        public void Dispose()
        {
            // Passing true releases the HTTP client; suppressing finalization afterwards stops the
            // finalizer from running this path again.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Standard dispose pattern: managed objects such as the HTTP client are only touched when
        /// disposing is true, because during finalization they may already have been finalized
        /// themselves.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    _httpClient.Dispose();
                }
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, and passes false so the HTTP client is left for
        /// its own finalizer.
        /// </summary>
        ~Client()
        {
            TraceWriter.Info("Client destructor");
            Dispose(false);
        }

        #endregion

        #region Public Xml Document Methods
        /// <summary>
        /// Emits one Customer record per user that has a customer id whose customer lookup returns
        /// a customer, merging user fields with customer, first contact and billing address fields.
        /// </summary>
        public string XmlDocumentCustomer()
        {
            TraceWriter.Info("XmlDocumentCustomer()");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("Customer");
            xmlDocument.AppendChild(recordsElement);

            // Every user is fetched in one call; customer details are then fetched per user, so
            // users sharing a customer id trigger repeated lookups.
            List<Entities.User> usersList = GetAllUsers();
            int count = usersList.Count;

            TraceWriter.Info($"XmlDocumentCustomer() - Found {count} users");

            // With zero users the loop is skipped and the result is a Customer records element
            // with no children.
            if (count > 0)
            {
                foreach (Entities.User user in usersList)
                {
                    TraceWriter.Info($"Processing User [{user.Username}] ({user.UserId})");
                    // Users without a CustomerId, and users whose customer lookup returns null,
                    // are skipped silently rather than written with empty customer fields.
                    if (user.CustomerId.HasValue)
                    {
                        Entities.Customer customer = this.GetCustomerDetails(customerId: user.CustomerId.Value);
                        if (customer != null)
                        {
                            TraceWriter.Info($"Processing Customer [{customer.Name}]");

                            var recordElement = xmlDocument.NewRecordElement();
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("UserId", user.UserId));
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("UserStatus", user.Status));
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Username", user.Username));
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Name", customer.Name));
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("AccountName", customer.AccountName));
                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("CustomerId", user.CustomerId));
                            // Only the first contact is exported; a customer with three contacts
                            // still yields one set of Contact fields, and one with none gets no
                            // Contact fields at all.
                            if (customer.Contacts.Count > 0)
                            {
                                Contact contact = customer.Contacts[0];
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ContactName", contact.Name));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ContactTitle", contact.Title));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ContactPhone", contact.Phone));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ContactMobile", contact.Mobile));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ContactEmail", contact.Email));

                            }
                            // The billing fields are omitted entirely when there is no billing
                            // address, so downstream readers must tolerate records with and
                            // without these six fields.
                            if (customer.BillingAddress != null)
                            {
                                Entities.Address address = customer.BillingAddress;
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressLine1", address.AddressLine1));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressLine2", address.AddressLine2));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressCity", address.City));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressStateRegion", address.State));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressCountry", address.Country));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("BillingAddressPostalCode", address.PostalCode));

                            }

                            recordsElement.AppendChild(recordElement);
                        }
                    }
                }
            }

            // Returns the serialized markup of the whole document, including the records root even
            // when no record was added.
            return xmlDocument.OuterXml;

        }

        /// <summary>
        /// Builds one Device record per zone usage entry for each device with the given status.
        /// </summary>
        public string XmlDocumentDevice(string cycleStartDate, string status = DeviceService.STATUS_ACTIVATED)
        {
            // The status filter, defaulting to the activated constant, is passed to the device
            // search here; the other builders call the search without a status.
            TraceWriter.Info($"XmlDocumentDeviceAsync({cycleStartDate}, {status})");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("Device");
            xmlDocument.AppendChild(recordsElement);


            // The search receives the converted date as its modified-since value, while the usage
            // call below receives the raw cycleStartDate string, so both forms must be valid for
            // the same input.
            string modifiedSince = Helper.ConvertDate(cycleStartDate);

            List<Entities.Device> devices = Devices.SearchAllDevicesAsync(modifiedSince, status).Result;

            if (devices != null)
            {
                foreach (Entities.Device deviceBasic in devices)
                {
                    TraceWriter.Info($"Processing Device [{deviceBasic.ICCID}]");

                    // Usage is fetched for every device before details, so devices with no zone
                    // usage cost one call and are then skipped without a detail or rate plan
                    // lookup.
                    Entities.DeviceUsageInZone deviceUsage = this.GetDeviceUsageByZone(deviceBasic.ICCID, cycleStartDate);

                    // The null-conditional chain turns a null usage or null zone array into null,
                    // and null > 0 is false, so either case skips the device just like an empty
                    // array.
                    if (deviceUsage?.DeviceCycleUsageInZones?.Count() > 0)
                    {

                        Entities.Device device = this.GetDeviceDetails(deviceBasic.ICCID);
                        if (device != null)
                        {
                            // The rate plan is looked up by the device detail's plan name in the
                            // cached list; a name with no match gives null and drops every zone
                            // record for that device.
                            Entities.RatePlan ratePlan = GetRatePlan(device.RatePlan);

                            if (ratePlan != null)
                            {
                                // One record per zone entry, so a device with usage in two zones
                                // yields two Device records sharing ICCID, customer and rate plan
                                // status.
                                foreach (Entities.DeviceCycleUsageInZoneData deviceData in deviceUsage.DeviceCycleUsageInZones)
                                {
                                    var recordElement = xmlDocument.NewRecordElement();
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("CycleStartDate", deviceUsage.CycleStartDate));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", deviceBasic.DeviceID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                    // RatePlan is the plan reported in the zone usage entry, while
                                    // StandardRatePlan comes from the search result, so the two
                                    // can differ within one record.
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", deviceData.RatePlan));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("StandardRatePlan", deviceBasic.RatePlan));
                                    // Status and SubscriberCharge come from the cached rate plan
                                    // found via the device details, not from the zone entry's
                                    // plan.
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Status", ratePlan.Status));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("SubscriberCharge", ratePlan.SubscriptionCharge));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DataVolume", deviceData.DataUsage));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSVolume", deviceData.TotalSMSUsage));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSMTVolume", deviceData.SmsMTCount));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSMOVolume", deviceData.SmsMOCount));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("VoiceVolume", deviceData.TotalVoiceUsage));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("VoiceMTVolume", deviceData.VoiceMTCount));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("VoiceMOVolume", deviceData.VoiceMOCount));

                                    recordsElement.AppendChild(recordElement);
                                }
                            }
                        }
                    }
                }
            }

            return xmlDocument.OuterXml;

        }

        /// <summary>
        /// Emits one RatePlan record per plan from a fresh fetch, independent of the RatePlansList
        /// cache.
        /// </summary>
        public string XmlDocumentRatePlan()
        {
            TraceWriter.Info("XmlDocumentRatePlan()");
            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("RatePlan");
            xmlDocument.AppendChild(recordsElement);

            List<Entities.RatePlan> ratePlans = this.GetAllRatePlans();
            // A null list yields an empty RatePlan records element instead of an exception.
            if (ratePlans != null)
            {
                foreach (Entities.RatePlan ratePlan in ratePlans)
                {
                    TraceWriter.Info($"Processing RatePlan [{ratePlan.Name}]");
                    var recordElement = xmlDocument.NewRecordElement();
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Name", ratePlan.Name));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("ID", ratePlan.Id));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("VersionID", ratePlan.VersionId));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("AccountName", ratePlan.AccountName));
                    // The charge is written with its currency form here, whereas the Device
                    // records use the plain SubscriptionCharge value.
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("SubscriptionCharge", ratePlan.SubscriptionChargeWithCurrency));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedDataUsageMB", ratePlan.DataUsage.TotalIncludedData));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("PlanType", ratePlan.Type));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("PaymentType", ratePlan.PaymentType));
                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Shared", ratePlan.IsShared));

                    recordsElement.AppendChild(recordElement);
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Emits at most one DataDetail record per device, built only from the first zone usage
        /// entry.
        /// </summary>
        public string XmlDocumentDataDetail(string cycleStartDate)
        {
            TraceWriter.Info($"XmlDocumentDeviceAsync({cycleStartDate})");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("DataDetail");
            xmlDocument.AppendChild(recordsElement);

            // As in the other cycle-based builders, the converted date drives the device search
            // and the raw string drives the usage call.
            string modifiedSince = Helper.ConvertDate(cycleStartDate);
            List<Entities.Device> devices = this.SearchAllDevices(modifiedSince);

            if (devices != null)
            {
                foreach (Entities.Device deviceBasic in devices)
                {
                    TraceWriter.Info($"Processing Device [{deviceBasic.ICCID}]");
                    Entities.DeviceUsageInZone deviceUsage = this.GetDeviceUsageByZone(deviceBasic.ICCID, cycleStartDate);

                    // Same null-safe zone check as in XmlDocumentDevice; a device passes only when
                    // its usage has at least one zone entry.
                    if (deviceUsage?.DeviceCycleUsageInZones?.Count() > 0)
                    {
                        Entities.DeviceCycleUsageInZoneData[] usageData = deviceUsage.DeviceCycleUsageInZones;
                        if (usageData.Any())
                        {
                            Entities.Device device = this.GetDeviceDetails(deviceBasic.ICCID);
                            if (device != null)
                            {
                                // Only entry 0 is read: with usage in zones A and B, only zone A's
                                // volume and plan appear, and zone B contributes nothing.
                                Entities.DeviceCycleUsageInZoneData data = usageData[0];
                                string ratePlanName = data.RatePlan;
                                // Unlike the Device, SMS and voice builders, the rate plan is
                                // resolved from the zone entry's plan name, not from the device
                                // details.
                                Entities.RatePlan ratePlan = GetRatePlan(ratePlanName);
                                if (ratePlan != null)
                                {
                                    var recordElement = xmlDocument.NewRecordElement();
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("CycleStartDate", deviceUsage.CycleStartDate));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", device.DeviceID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", ratePlanName));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Zone", data.Zone));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DataVolumeMB", data.DataUsageInMB));
                                    // Both DataCharge and IncludedDataMB hold the literal "Pooled"
                                    // for pooled plans and an empty string otherwise; no amount is
                                    // computed.
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DataCharge", ratePlan.IsPooled ? "Pooled" : ""));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedDataMB", ratePlan.IsPooled ? "Pooled" : ""));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("PlanType", ratePlan.Type));
                                    recordsElement.AppendChild(recordElement);
                                }
                            }
                        }
                    }
                }
            }

            return xmlDocument.OuterXml;

        }

        /// <summary>
        /// Emits one SIMCard record per device whose detail, session and usage lookups all return
        /// non-null values.
        /// </summary>
        public string XmlDocumentSIMCard(string cycleStartDate)
        {
            TraceWriter.Info($"XmlDocumentDeviceAsync({cycleStartDate})");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("SIMCard");
            xmlDocument.AppendChild(recordsElement);
            string modifiedSince = Helper.ConvertDate(cycleStartDate);
            List<Entities.Device> devices = this.SearchAllDevices(modifiedSince);

            if (devices != null)
            {
                foreach (Entities.Device deviceBasic in devices)
                {
                    TraceWriter.Info($"Processing Device [{deviceBasic.ICCID}]");
                    // Three remote calls per device run in sequence, and the later ones run only
                    // if the earlier ones returned non-null, so a null at any step drops the
                    // device without a record.
                    Entities.Device device = this.GetDeviceDetails(deviceBasic.ICCID);
                    if (device != null)
                    {
                        Entities.Session session = this.GetSessionDetails(deviceBasic.ICCID);
                        if (session != null)
                        {
                            Entities.DeviceUsage deviceUsage = this.GetDeviceUsage(deviceBasic.ICCID);
                            if (deviceUsage != null)
                            {
                                var recordElement = xmlDocument.NewRecordElement();
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("DateAdded", device.DateAdded));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", device.DeviceID));
                                // The raw usage value is converted by Helper.ConvertBytesToMBs
                                // before writing; the SMS count is written as returned.
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("MonthToDateUsageMB", Helper.ConvertBytesToMBs(deviceUsage.DataUsageValue)));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("MonthToDateSMS", deviceUsage.SMSUsage));
                                // InSession is the only field taken from the session lookup, yet a
                                // null session still drops the whole record.
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("InSession", session.InSession));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("FixedIPAddress", device.FixedIPAddress));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("FixedIpv6Address", device.FixedIpv6Address));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("MSISDN", device.MSISDN));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("EndConsumerId", device.EndConsumerId));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", device.RatePlan));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("UsageLimitReached", deviceUsage.OverageLimitReached));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("IMSI", device.IMSI));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("SIMStatus", device.Status));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("DateActivated", device.DateActivated));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("AccountId", device.AccountId));
                                recordElement.AppendChild(xmlDocument.NewFieldValueElement("CommunicationPlan", device.CommunicationPlan));

                                recordsElement.AppendChild(recordElement);
                            }
                        }
                    }
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Emits separate MT and MO SMSDetail records per zone entry, each only when its count is
        /// above zero.
        /// </summary>
        public string XmlDocumentSMSDetail(string cycleStartDate)
        {

            TraceWriter.Info($"XmlDocumentSMSDetail({cycleStartDate}");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("SMSDetail");
            xmlDocument.AppendChild(recordsElement);
            string modifiedSince = Helper.ConvertDate(cycleStartDate);
            List<Entities.Device> devices = this.SearchAllDevices(modifiedSince);

            if (devices != null)
            {
                foreach (Entities.Device deviceBasic in devices)
                {
                    TraceWriter.Info($"Processing Device [{deviceBasic.ICCID}]");
                    Entities.DeviceUsageInZone deviceUsage = this.GetDeviceUsageByZone(deviceBasic.ICCID, cycleStartDate);

                    // Devices with no zone usage entries produce no records and trigger no detail
                    // or rate plan lookup.
                    if (deviceUsage?.DeviceCycleUsageInZones?.Count() > 0)
                    {
                        foreach (Entities.DeviceCycleUsageInZoneData deviceData in deviceUsage.DeviceCycleUsageInZones)
                        {
                            int mtSmsUsage = deviceData.SmsMTCount;
                            int moSmsUsage = deviceData.SmsMOCount;
                            // Zones with neither MT nor MO messages are skipped before any detail
                            // lookup.
                            if (mtSmsUsage > 0 || moSmsUsage > 0)
                            {
                                // Device details and the rate plan are resolved inside the zone
                                // loop, so a device with SMS traffic in three zones is fetched
                                // three times.
                                Entities.Device device = this.GetDeviceDetails(deviceBasic.ICCID);
                                if (device != null)
                                {
                                    Entities.RatePlan ratePlan = GetRatePlan(device.RatePlan);
                                    if (ratePlan != null)
                                    {
                                        // For a zone with MT 4 and MO 0 only one record is
                                        // written, with SMSVolume 4 and MessageType MT; with MT 4
                                        // and MO 2 there are two records, MT then MO.
                                        if (mtSmsUsage > 0)
                                        {
                                            var recordElement = xmlDocument.NewRecordElement();
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("CycleStartDate", deviceUsage.CycleStartDate));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", device.DeviceID));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", deviceData.RatePlan));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Zone", deviceData.Zone));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("PlanType", ratePlan.Type));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedMode", ratePlan.SMSIncludedMode));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSVolume", mtSmsUsage));
                                            // As in the data builder, charge and included fields
                                            // carry only the literal "Pooled" or an empty string.
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSCharge", ratePlan.IsPooled ? "Pooled" : ""));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedSMS", ratePlan.IsPooled ? "Pooled" : ""));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("MessageType", "MT"));
                                            recordsElement.AppendChild(recordElement);

                                        }
                                        // Independent of the MT branch, so a zone with only
                                        // outbound messages still yields its MO record.
                                        if (moSmsUsage > 0)
                                        {
                                            var recordElement = xmlDocument.NewRecordElement();
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("CycleStartDate", deviceUsage.CycleStartDate));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", device.DeviceID));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", deviceData.RatePlan));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("Zone", deviceData.Zone));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("PlanType", ratePlan.Type));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedMode", ratePlan.SMSIncludedMode));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSVolume", moSmsUsage));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("SMSCharge", ratePlan.IsPooled ? "Pooled" : ""));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedSMS", ratePlan.IsPooled ? "Pooled" : ""));
                                            recordElement.AppendChild(xmlDocument.NewFieldValueElement("MessageType", "MO"));
                                            recordsElement.AppendChild(recordElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return xmlDocument.OuterXml;
        }

        /// <summary>
        /// Emits one VoiceDetail record per zone entry for devices with zone usage, a device detail
        /// and a matching rate plan.
        /// </summary>
        public string XmlDocumentVoiceDetail(string cycleStartDate)
        {
            TraceWriter.Info($"XmlDocumentVoiceDetail({cycleStartDate})");

            IManXmlDocument xmlDocument = new IManXmlDocument();
            var recordsElement = xmlDocument.NewRecordsElement("VoiceDetail");
            xmlDocument.AppendChild(recordsElement);

            string modifiedSince = Helper.ConvertDate(cycleStartDate);
            List<Entities.Device> devices = this.SearchAllDevices(modifiedSince);
            if (devices != null)
            {
                foreach (Entities.Device deviceBasic in devices)
                {
                    TraceWriter.Info($"Processing Device [{deviceBasic.ICCID}]");
                    Entities.DeviceUsageInZone deviceUsage = this.GetDeviceUsageByZone(deviceBasic.ICCID, cycleStartDate);

                    if (deviceUsage?.DeviceCycleUsageInZones?.Count() > 0)
                    {
                        Entities.Device device = this.GetDeviceDetails(deviceBasic.ICCID);
                        if (device != null)
                        {
                            Entities.RatePlan ratePlan = GetRatePlan(device.RatePlan);
                            if (ratePlan != null)
                            {

                                // Voice records are written even when TotalVoiceUsage is zero,
                                // unlike the SMS builder, which filters on counts.
                                foreach (Entities.DeviceCycleUsageInZoneData deviceData in deviceUsage.DeviceCycleUsageInZones)
                                {
                                    var recordElement = xmlDocument.NewRecordElement();
                                    // The record is attached before its fields are added; XML
                                    // nodes are live, so fields appended afterwards still appear
                                    // in the output.
                                    recordsElement.AppendChild(recordElement);

                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("ICCID", deviceBasic.ICCID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("CycleStartDate", deviceUsage.CycleStartDate));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("DeviceID", device.DeviceID));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Customer", device.Customer));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("RatePlan", deviceData.RatePlan));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("Zone", deviceData.Zone));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("PlanType", ratePlan.Type));
                                    // The voice included mode is taken from the rate plan resolved
                                    // via the device details, not from the zone entry's plan name.
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("IncludedMode", ratePlan.VoiceIncludedMode));
                                    recordElement.AppendChild(xmlDocument.NewFieldValueElement("VoiceVolume", deviceData.TotalVoiceUsage));

                                }
                            }
                        }
                    }
                }
            }


            return xmlDocument.OuterXml;

        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Each public getter below wraps one async service call and blocks on .Result; a faulted
        /// task surfaces as an AggregateException wrapping the service error.
        /// </summary>
        public Entities.Customer GetCustomerDetails(int customerId)
        {
            return Customers.GetCustomerDetailsAsync(customerId).Result;
        }

        /// <summary>
        /// Used only by the customer builder; its result is read for Count without a null check.
        /// </summary>
        public List<Entities.User> GetAllUsers()
        {
            return Users.GetAllUsersAsync().Result;
        }

        /// <summary>
        /// Always hits the rate plan service; use RatePlansList when the cached list is enough.
        /// </summary>
        public List<Entities.RatePlan> GetAllRatePlans()
        {
            return RatePlans.GetAllRatePlansAsync().Result;
        }

        /// <summary>
        /// Calls the search without a status argument, so the filter is whatever that overload
        /// applies, unlike XmlDocumentDevice.
        /// </summary>
        public List<Entities.Device> SearchAllDevices(string modifiedSince)
        {
            return Devices.SearchAllDevicesAsync(modifiedSince).Result;
        }

        /// <summary>
        /// Called per device by every device-based builder, and per zone in the SMS builder, so it
        /// dominates the number of requests.
        /// </summary>
        public Entities.Device GetDeviceDetails(string iccid)
        {
            return Devices.GetDeviceDetailsAsync(iccid).Result;
        }


        /// <summary>
        /// Takes the raw cycleStartDate, not the converted modified-since value used for the device
        /// search.
        /// </summary>
        public Entities.DeviceUsageInZone GetDeviceUsageByZone(string iccid, string cycleStartDate)
        {
            return DeviceUsageByZone.GetDeviceUsageByZoneAsync(iccid, cycleStartDate).Result;
        }

        /// <summary>
        /// Only the SIM card builder uses this, and only for the InSession field.
        /// </summary>
        public Entities.Session GetSessionDetails(string iccid)
        {
            return Sessions.GetSessionDetailsAsync(iccid).Result;
        }

        /// <summary>
        /// Returns the device usage that the SIM card builder uses for its month-to-date and limit
        /// fields.
        /// </summary>
        public Entities.DeviceUsage GetDeviceUsage(string iccid)
        {
            return Usage.GetDeviceUsageAsync(iccid).Result;
        }

        #endregion

        #region _Private

        /// <summary>
        /// Exact, case-sensitive name match on the cached list; no match gives null, which makes
        /// callers skip the device, and two plans with the same name make SingleOrDefault throw
        /// InvalidOperationException.
        /// </summary>
        private Entities.RatePlan GetRatePlan(string ratePlanName)
        {
            return RatePlansList.SingleOrDefault(rp => rp.Name == ratePlanName);
        }

        #endregion
    }
}
