namespace EMapCamCoverage
{
    //used to select proper network node config in XmlFileHandler and MoveAddEntityPrompt
    internal enum ResetNetNodeConfig
    {
        None=0,
        NoNetNode,
        NewNetNode,
        ExistingNetNode
    }
}
