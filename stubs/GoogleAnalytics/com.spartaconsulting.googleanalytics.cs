// Stand-in for the Google Analytics plugin's namespace: GAnalytics.cs imports it and takes nothing from it.
namespace com.spartaconsulting.googleanalytics
{
}
