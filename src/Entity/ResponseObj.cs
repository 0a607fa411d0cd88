/*
 * Holds the status the tool prints: "00" for success, "01" for failure, plus a message.
 */
namespace UniDrawer.Entity
{
    class ResponseObj
    {
        public string ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
    }
}
