/*
 * One exception-suppression rule: a method name to match and optional text the message must
 * contain.
 */
namespace AboutUtil
{
    public class LogFilterConfiguration
    {
        public string Text { get; set; }
        public string Method { get; set; }
    }
}
