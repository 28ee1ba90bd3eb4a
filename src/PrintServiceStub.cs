/*
 * Empty public class whose only constructor takes no arguments and does nothing.
 */
namespace NormeTia
{
    public class PrintServiceStub
    {
        public PrintServiceStub()
        {

        }
    }
}
