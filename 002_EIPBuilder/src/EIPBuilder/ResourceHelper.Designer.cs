using System.Linq;

namespace EIPBuilder {

    internal class ResourceHelper {

        public ResourceHelper(string resourceName, System.Reflection.Assembly assembly) {
            this.ResourceManager = new System.Resources.ResourceManager(resourceName, assembly);
        }

        private System.Resources.ResourceManager ResourceManager { get; set; }

        public string GetResourceName(string value) {
            return this.ResourceManager.GetResourceSet(System.Threading.Thread.CurrentThread.CurrentCulture, true, true).OfType<System.Collections.DictionaryEntry>().FirstOrDefault(dictionaryEntry => dictionaryEntry.Value.ToString() == value).Key.ToString();
        }

        public string GetResourceValue(string name) {
            var value = this.ResourceManager.GetString(name);
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
