using FileManager.Ecat;
using FileManager.Eip;

namespace FileManager
{
    /// <summary>
    /// Chooses the file operator by the key the builder passes: "ECAT" for ESI files, "EIP" for EDS files.
    /// </summary>
    public class Factory
    {
        private readonly string key;

        public Factory(string key)
        {
            this.key = key;
        }

        public Base CreateFileOperator()
        {
            if (key == "ECAT")
            {
                return new EcatMain();
            }
            return new EipMain();
        }
    }
}
