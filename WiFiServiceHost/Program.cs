using System;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Windows.Forms;
using WiFiServiceLib;

namespace WiFiServiceHost
{
	/// <summary>
	/// Host for the Elretra WiFiService.
	/// </summary>
	class Program
	{
		/// <summary>
		/// If 1 param, assume basedriver is starting the service. 
		/// If 2 params and the second is "stop", signal
		/// the eventwaithandle created by the basedriver.
		/// </summary>
		static void Main(string[] args)
		{
			// Stays null when no event name is passed or the event cannot be opened in start mode;
			// the host then runs until the message box is closed.
			EventWaitHandle servicestop = null;

			// Look for parameters. We will hold the eventwaithandle
			// created by our caller until our service is fully open
			// for business.
			if (args.Length > 0)
			{
				try
				{
					// The first parameter is the name of the EventWaitHandle
					// object created by our caller.
					servicestop = new EventWaitHandle(false, EventResetMode.ManualReset, args[0]);

					// If the second param is "stop", it means user has chosen
					// to stop sharing, so tell basedriver to halt.
					if ((args.Length > 1) && (args[1] == "stop"))
					{
						// A named EventWaitHandle is opened if it exists and created otherwise, so
						// with no host waiting on it this set has no effect elsewhere.
						servicestop.Set();
						return;
					}
				}
				catch (Exception ex)
				{
					// A stop request that cannot reach the event must not start another host.
					if ((args.Length > 1) && (args[1] == "stop"))
					{
						Trace.TraceError("WiFiServiceHost: cannot signal stop: " + ex.Message);
						return;
					}
				}
			}

			ServiceHost wifiservice = null;

			try
			{
				// Create the service. The URL is private to this system.
				Uri[] baseAddresses = new Uri[1] {
					new Uri ("net.pipe://localhost/LLWiFiDirectService")
				};
				wifiservice = new ServiceHost(typeof(WiFiDirectListener), baseAddresses);
				// Both timeouts are raised to 24 hours so an idle client session is not dropped by
				// the binding's shorter defaults.
				NetNamedPipeBinding binding = new NetNamedPipeBinding()
				{
					ReceiveTimeout = new TimeSpan(24, 0, 0), // this is a suggested value
					SendTimeout = new TimeSpan(24, 0, 0), // this is a suggested value 
				};

				// Add endpoint with interface, binding, relative URL. Event though we're
				// requiring the .exe to be running, we can still get this error message:
				// 'FilterPipeEndpoints.avp' is installed but is not configured to filter WCF named pipe bindings (Code: 0x8056000A). 
				wifiservice.AddServiceEndpoint(typeof(IWiFiDirectListener), binding, "WiFiDirectListener");

				// Start listening for clients such as LaunchAppWithUI.exe.
				wifiservice.Open();
				Trace.TraceInformation("The service is ready.");

				// If basedriver gave us an EventWaitHandle, wait until
				// it is signaled to stop the service.
				if (servicestop != null)
					servicestop.WaitOne();
				else
					MessageBox.Show("Click OK to terminate the service.", "Elretra WiFi Direct Host");

				Trace.TraceInformation("Stopping service.");
				// Close lets open sessions finish; the catch below uses Abort instead so a faulted
				// host is torn down without throwing.
				wifiservice.Close();
			}
			catch (Exception ex)
			{
				Trace.TraceError("WiWFiServiceHost: An exception occurred: " + ex.Message);

				// Abnormal termination. Abort service without throwing any exception.
				wifiservice?.Abort();
			}
		}
	}
}
