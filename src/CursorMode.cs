/// <summary>
/// Names three cursor modes: cursor, mouse and gantry.
/// </summary>
public enum CursorMode { cursor, mouse, gantry }
