/*
 * Forwards a screen name to LogScreen on the shared singleton instance.
 */
using com.spartaconsulting.googleanalytics;

namespace MELDENEX
{
	public class GAnalytics : AsSingleton<GoogleAnalyticsV3>
	{
		public void LogScreen( string name )
		{
			GAnalytics.instance.LogScreen( name );
		}
	}
}
