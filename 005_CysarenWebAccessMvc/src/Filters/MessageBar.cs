/*
 * A global MVC filter that, only while debug logging is enabled, copies the debug flag and a
 * formatted temp path from AppModel into the ViewBag before each result runs.
 */
using System;
using System.Web.Mvc;
using Cysaren.WebAccessMvc.Models;

namespace Cysaren.WebAccessMvc.Filters {
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class MessageBar : ActionFilterAttribute
	{
        public override void OnResultExecuting(ResultExecutingContext pFilterContext) {
        	// When debug logging is off, nothing is set, so views read these ViewBag entries as
        	// null.
        	if (AppModel.DebugLogEnabled) {
        		pFilterContext.Controller.ViewBag.DebugLogEnabled = AppModel.DebugLogEnabled;
        		pFilterContext.Controller.ViewBag.UsersTempPathToAppFormatted = AppModel.UsersTempPathToAppFormatted;
        	}
        }
	}
}
