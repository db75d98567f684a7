/*
 * Pairs a map's display name with its UID string, both fixed at construction: ToString yields the
 * name and MapUID the identifier.
 */
namespace EMapCamCoverage
{
    public class ComboBoxMapItem
    {
        private string mapName;
        private string mapUid;

        public string MapUID
        {
            get { return mapUid; }
        }

        public override string ToString()
        {
            return mapName;
        }

        public ComboBoxMapItem(string mn, string mu)
        {
            mapName = mn;
            mapUid = mu;
        }
    }
}
