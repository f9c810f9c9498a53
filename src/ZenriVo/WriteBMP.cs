/*
 * Accepts a file name; its private header method returns zero.
 */
namespace ZenriVo
{
    public class WriteBMP
    {
        public WriteBMP(string sFileName)
        {

        }

        private int WriteHeader()
        {
            return 0;
        }
    }
}
