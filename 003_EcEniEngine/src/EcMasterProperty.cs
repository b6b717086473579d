namespace EcEniEngine
{
    /// <summary>
    /// A named value of the master's settings.
    /// </summary>
    public class EcMasterProperty
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
