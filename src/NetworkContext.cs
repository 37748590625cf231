/// <summary>
/// Names three network contexts: None, Prod and Demo.
/// </summary>
public enum NetworkContext { None, Prod, Demo }
