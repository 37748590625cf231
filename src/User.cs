/*
 * Serializable user record: the name constructor also sets a new GUID string as the ID, the empty
 * one leaves both unset, and logs are appended in order.
 */
using System.Collections.Generic;

[System.Serializable]
public class User
{
    public string uniqueID;
    public string username;
    public List<string> logs = new List<string>();

    public User() { }

    public User(string name)
    {
        username = name;
        uniqueID = System.Guid.NewGuid().ToString();
    }

    public void AddLog(string log)
    {
        logs.Add(log);
    }
}
