/*
 * Holds a notification's header, body text and integer icon value.
 */
namespace zeusWeather
{
    public class NotificationMessage
    {
        public string MessageText { get; set; }
        
        public string MessageHeder {  get; set; }
        
        public int Icon { get; set; }
    }
}
