/*
 * A sample event whose two public properties FillBodyData picks up by reflection, giving TestBool
 * true and TestString test.
 */
namespace Assets.Code.Analytics.Events
{
    public class AnalyticsTestEvent : AnalyticsTitleEvent
    {
        public bool TestBool { get; set; }
        public string TestString { get; set; }

        public AnalyticsTestEvent(string name) : base(name)
        {
            TestBool = true;
            TestString = "test";
        }
    }
}
