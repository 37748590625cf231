using Tamarin.Common;
using UnityEngine;

public class NetworkSettings : Singleton<NetworkSettings>
{
    [Header("Settings")]
    public NetworkContext context;
    public string ip;
    
    /*
     TO CREATE A NEW IP/CONTEXT:
     1. Add item to NetworkContext.cs
     2. Give that context an IP value here.
     3. Create / find build mode & device that uses that new context to test other side believably.
     
     */
    
    public override void Awake() {
        switch (context) {
            case NetworkContext.None :
                ip = "203.0.113.10";
                break;
            case NetworkContext.Prod :
                ip = "203.0.113.10";
                break;
            case NetworkContext.Demo :
                ip = "203.0.113.20";
                break;
        }
    }
}
