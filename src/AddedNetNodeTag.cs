/*
 * Pairs a network node id with a map uid string. The constructor sets both values, and the public
 * properties can read or reassign them later.
 */
namespace EMapCamCoverage
{
    //Used when a node is added over an existing camera.
    internal class AddedNetNodeTag
    {
        private int nnId;
        public int NnId
        {
            get { return nnId; }
            set { nnId = value; }
        }
        private string mapUidStr;
        public string MapUidStr
        {
            get { return mapUidStr; }
            set { mapUidStr = value; }
        }
        public AddedNetNodeTag(int id, string mapUidStr)
        {
            this.nnId = id;
            this.mapUidStr = mapUidStr;
        }
    }
}
