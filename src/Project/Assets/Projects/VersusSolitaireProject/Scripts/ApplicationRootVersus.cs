using BestHTTP;
using DevSaves;
using Jalbelio.Analytics.MHAppInfo;
using Jalbelio.Analytics.MHDataTrack;
using Jalbelio.Events;
using Jalbelio.MHTime;
using AlraVex.Game;
using UnityEngine;
using Jalbelio;
using Jalbelio.Navigation;
using Jalbelio.Util;
using AlraVex;


namespace Jalbelio.VersusSolitaire
{
    public class ApplicationRootVersus : ApplicationRootNode
    {}
}
