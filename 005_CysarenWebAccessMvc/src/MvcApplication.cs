/*
 * Runs the ASP.NET MVC application lifecycle. Startup registers routes, the global MessageBar
 * filter and error reporting, reads configuration, opens an OleService to load the client id and
 * global options, then blocks until license data and used licenses are checked. Unhandled errors
 * are routed by hand to ErrorController with the status code, the exception and request details,
 * and an error report is saved. Session end disposes the session's OleService and deletes the user
 * folder, and application end deletes folders. A 302 sent to an Ajax request while forms
 * authentication is on is turned into a 401.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Text;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using System.Web.Security;
using Resources;
using Cysaren.WebAccessMvc.Models;
using Cysaren.WebAccessMvc.Classes;
using Cysaren.WebAccessMvc.Filters;
using Cysaren.WebAccessMvc.Service;

namespace Cysaren.WebAccessMvc {
    public class MvcApplication : HttpApplication {
        public static void RegisterRoutes(RouteCollection pRoutes) {			
			// Requests matching these patterns (.axd handlers, favicon, sitemap.xml, IPC$,
			// JavaScript source maps) bypass MVC routing, so no controller is looked up for them.
			pRoutes.IgnoreRoute("{resource}.axd/{*pathInfo}");
			pRoutes.IgnoreRoute("{*favicon}", new { favicon = @"(.*/)?favicon.ico(/.*)?" });
			pRoutes.IgnoreRoute("sitemap.xml");
			pRoutes.IgnoreRoute("IPC$");
			pRoutes.IgnoreRoute("{*alljsmapfiles}", new { alljsmapfiles = @".*\.js.map(/.*)?" });

			// With these defaults "/" resolves to Home/Index and "/Home" to Home/Index, with id
			// left optional.
			RouteValueDictionary lDictionary = new RouteValueDictionary { { "controller", "Home" }, { "action", "Index" }, { "id", UrlParameter.Optional } };
			pRoutes.MapRoute("Default", "{controller}/{action}/{id}", lDictionary);
		}


        
		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "MVC-Framework prescribes not static signature.")]
        protected void Application_Start() {
			EventLogger.Write("Application Start", EventLogEntryType.Information);

            // Assigning replaces the whole protocol set, so outgoing connections may use only TLS
            // 1.2 or 1.3.
            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls13;

            AreaRegistration.RegisterAllAreas();

			// Registered globally, so MessageBar runs for results of every controller.
			GlobalFilters.Filters.Add(new MessageBar(), 0);
			RegisterRoutes(RouteTable.Routes);
		    ErrorReportWrapper.SetupErrorReportingForApp();

			WebAccessConfig.ReadOrCreateDefaultXml();
			AppModel.DebugLogEnableViaConfig();

		    EventLogger.Write("OLE initialization", EventLogEntryType.Information);
			// Created before the license task so the closure can set its LicenseCountPlain and
			// later call CheckUsedLicenses on it.
			AppUser lUserModel = new AppUser();
			try {
				// The service is disposed right after the client id and global options are read; a
				// failure in ReadXml only clears GlobalOptionsLoaded, and startup goes on.
				using(OleService lOleService = new OleService("Application_Start")) {
					AppModel.ClientId = lOleService.ClientId;
					try {
						GlobalOptions.ReadXml(lOleService);
					} catch(Exception ex) {
						EventLogger.WriteException(ex);
						AppModel.GlobalOptionsLoaded = false;
					}
				}
			} catch(COMException ex) {
				// A COMException here marks the backend as not registered and returns early,
				// skipping licensing, container directory creation, host name validation and the
				// AD cache interval.
				EventLogger.WriteException(ex);
				AppModel.SoSIsRegistered = false;
				return;
			}

		    EventLogger.Write("CysarenLicense initialization", EventLogEntryType.Information);
            try {
					AppModel.LicenseManager = Cysaren.License.Validation.LicenseManagerFactory.CreateLicenseManager(Cysaren.License.Common.LicenseDocument.FromJson(global::Resources.Site.LicenseDocument), false);

		    	// Task.Run followed by Wait blocks startup until the task ends; an exception
		    	// rethrown inside surfaces from Wait as an AggregateException, which the outer
		    	// catch logs with its inner message and rethrows.
		    	System.Threading.Tasks.Task.Run(async () => {
					try{
						// A false result is only logged; the checks below still read
						// LicenseInformation.
						if(await AppModel.GetLicenseInformation() == false) {
	    					EventLogger.Write(String.Format(CultureInfo.InvariantCulture, "Could not retrieve license information"), EventLogEntryType.Error);
						}

						if(AppModel.LicenseInformation.State == Cysaren.License.LicenseState.Valid) {						
							TimeSpan lRemainingTime;
							if(AppModel.IsTrial()) {
								// Days counts whole days, truncated: an expiry 14 days and 20
								// hours away gives 14.
								lRemainingTime = (AppModel.LicenseInformation.ExpirationDate - DateTime.Now).Value;
								// Trials get a fixed count of 250; other licenses use
								// NumericalValue raised to at least 1, so 0 becomes 1.
								lUserModel.LicenseCountPlain = 250;
							} else {
								lRemainingTime = AppModel.LicenseInformation.Maintenance.EndDate - DateTime.Now;
								lUserModel.LicenseCountPlain = Math.Max(1,AppModel.LicenseInformation.NumericalValue);
							}
							// Set only for a Valid license; otherwise LicenseDaysAvailable keeps
							// its prior value, which the check below still reads.
							AppModel.LicenseDaysAvailable = lRemainingTime.Days;
						}
	    				EventLogger.Write(String.Format(CultureInfo.InvariantCulture, "License Count: {0}", lUserModel.LicenseCountPlain), EventLogEntryType.Information);

						// Under 15 days a warning is logged, using the maintenance-expiry text for
						// Permanent licenses and the license-expiry text for the rest, filled with
						// type and days.
						if(AppModel.LicenseDaysAvailable < 15) {						
	    					EventLogger.Write(String.Format(CultureInfo.InvariantCulture, AppModel.LicenseInformation.Type == Cysaren.License.LicenseType.Permanent ? global::Resources.Site.LicenseMaintenanceExpirationHint : global::Resources.Site.LicenseExpirationHint, AppModel.LicenseInformation.Type, AppModel.LicenseDaysAvailable), EventLogEntryType.Warning);						
						}

						if(AppModel.LicenseInformation.State == Cysaren.License.LicenseState.NeedsActivation) {
	    					EventLogger.Write(String.Format(CultureInfo.InvariantCulture, "{0} license requires manual activation", AppModel.LicenseInformation.Type), EventLogEntryType.Error);
						}
						if(AppModel.LicenseInformation.Type == Cysaren.License.LicenseType.Trial) {
							if(AppModel.LicenseInformation.State == Cysaren.License.LicenseState.Expired) {
	    						EventLogger.Write(String.Format(CultureInfo.InvariantCulture, "{0} license has expired", AppModel.LicenseInformation.Type), EventLogEntryType.Error);
							} else if(AppModel.LicenseInformation.State != Cysaren.License.LicenseState.Valid) {
	    						EventLogger.Write(String.Format(CultureInfo.InvariantCulture, "{0} license not valid", AppModel.LicenseInformation.Type), EventLogEntryType.Error);
							}
						}

						// Awaited inside the task, so startup also waits for the used-license
						// check.
						await lUserModel.CheckUsedLicenses().ConfigureAwait(false);
					}
					catch (Exception ex) {
						EventLogger.Write("Start exception " + ex.Message, EventLogEntryType.Error);
						if (ex.InnerException != null) {
							EventLogger.Write("Start inner exception " + ex.InnerException.Message, EventLogEntryType.Error);
						}
						throw;
					}
		    	}).Wait(); // using async initialisation but need to wait here
            }
            catch (Exception ex) {
				EventLogger.Write("Start exception " + ex.Message, EventLogEntryType.Error);
				if (ex.InnerException != null) {
					EventLogger.Write("Start inner exception " + ex.InnerException.Message, EventLogEntryType.Error);
				}
				// Rethrowing aborts Application_Start, so the steps below do not run.
				throw;
			}

			FileService.CreateContainerDirectory();

            AppModel.ValidateLowercaseInHostNames();
            
            // AD group cache entries are set to be requeried every 15 minutes.
            ADGroupCache.DefaultInstance.RequeryInterval = new TimeSpan(0, 0, 15, 0);
        }


        protected void Application_Error(Object sender, EventArgs e) {
            const string lErrorControllerName = "Error";
            const string lErrorControllerAction = "Index";
            
			string lAdditionalInfo = String.Empty;

            try {
    			// If reading the request throws HttpException, the catch replaces all gathered
    			// info with a fixed message.
    			lAdditionalInfo = lAdditionalInfo + "Request Uri: " + HttpContext.Current.Request.Url.AbsoluteUri;

                if(HttpContext.Current.Request.HttpMethod == "POST") {
                    // The body may already have been read, so the stream is rewound to its start
                    // first.
                    HttpContext.Current.Request.InputStream.Position = 0;
                    // Passing leaveOpen true keeps the request stream usable after the reader is
                    // disposed.
                    using(StreamReader reader = new StreamReader(HttpContext.Current.Request.InputStream, Encoding.UTF8, true, 1024, true)) {
						string ReadToEnd= reader.ReadToEnd();

						// A body mentioning "Password" in any letter case is replaced whole by a
						// resource message, so the body never reaches the report.
						if (ReadToEnd.IndexOf("Password", StringComparison.OrdinalIgnoreCase) >= 0) {
							ReadToEnd = global::Resources.Site.CannotShowParametersBecauseOfPassword;
						}

						lAdditionalInfo = lAdditionalInfo + " | Params: " + ReadToEnd;
                    }
                }
            } catch (HttpException) {
                lAdditionalInfo = "Can not get URL Information.";
            }

            Exception lException = Server.GetLastError();
            // Clearing the error stops ASP.NET from rendering its own error page over the one
            // produced below.
            Server.ClearError();
			int lStatusCode;
			// Only the exact HttpException type gives its own code, for example 404; subclasses
			// and all other exceptions become 500.
			if(lException.GetType() == typeof(HttpException)) {
				lStatusCode = ((HttpException)lException).GetHttpCode();
			} else {
				lStatusCode = 500;				
			}

            HttpContextWrapper httpContext = new HttpContextWrapper(HttpContext.Current);

            RouteData lRouteData = new RouteData();
            lRouteData.Values.Add("controller", lErrorControllerName);
            lRouteData.Values.Add("action", lErrorControllerAction);

            lRouteData.Values.Add("pStatusCode", lStatusCode);
            lRouteData.Values.Add("pException", lException);
            lRouteData.Values.Add("pIsAjaxRequest", httpContext.Request.IsAjaxRequest());
            lRouteData.Values.Add("pAdditionalInfo", lAdditionalInfo);

			Dictionary<String, String> lParameters = new Dictionary<String, String> {
				{ "AdditionalInfo", lAdditionalInfo }
			};

			// The report is saved before the error page runs, with the additional info as its only
			// parameter.
			ErrorReportWrapper.SaveErrorReport(lException, lParameters);

			// ErrorController is built and run by hand with a RequestContext made from the current
			// context and the route data above, then disposed.
			using(Controllers.ErrorController lErrorController = new Controllers.ErrorController()) {
				RequestContext context = new RequestContext(httpContext, lRouteData);
				lErrorController.BaseExecute(context);
			}
            // Ending the response keeps anything else from being appended after the error page.
            Response.End();
        }


		[SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "MVC-Framework prescribes not static signature.")]
        protected void Application_End() {
            EventLogger.Write("Application End", EventLogEntryType.Information);          
		    FileService.DeleteFolders();
        }

        [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode", Justification = "Actions must be Methods given by the Framework.")]
		void Session_End(Object sender, EventArgs e) {
			
			// The application lock serializes this cleanup with other code that holds the same
			// lock.
			Application.Lock();
			// The OleService entry gates all cleanup: without it the user folder is not deleted
			// either.
			if(Session[Constants.OleServiceFromSession] != null) {
				OleService lService = Session[Constants.OleServiceFromSession] as OleService;

				AppUser lUserModel = Session["CurrentUser"] as AppUser;
				if(lUserModel != null) {
					FileService.DeleteUserFolder(lUserModel.SamAccountName);
				}

				// The as-cast yields null for any other type, so only a real OleService is
				// disposed.
				if(lService != null) {
					lService.Dispose();
				}
				Session.Remove(Constants.OleServiceFromSession);
			}
			Application.UnLock();
		}


		protected void Application_EndRequest() {
			HttpContextWrapper httpContext = new HttpContextWrapper(HttpContext.Current);

			// The 302 becomes a 401 with the body cleared, so client script sees a status code
			// instead of a redirect that XMLHttpRequest would follow silently.
			if (httpContext.Response.StatusCode == 302 && httpContext.Request.IsAjaxRequest() && FormsAuthentication.IsEnabled) {
				httpContext.Response.Clear();
				httpContext.Response.ClearContent();
				httpContext.Response.StatusCode = 401;
			}
		}

    }
}
