/*
 * One result of IRiskyApps.CheckForRiskyAppsAsync; Dangerous may be null.
 */
using System;

namespace Elretra.CloudServices.Interfaces
{
	public class CheckRiskyAppReturn
	{
		public String AppName { get; set; }
		public bool? Dangerous { get; set; }
	}
}
