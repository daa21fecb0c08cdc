/*
 * Builds a new Session filled with placeholder values: a fixed name, an empty description and text
 * script, looping off and fresh subliminal settings. Each call returns its own instance.
 */
using UnityEngine;

public class TorradorPersistenceManager : MonoBehaviour {
    /// <summary>
    /// the session data an old (v1) file lacks
    /// </summary>
    public Session GetScriptCollection() {
        Session session = new Session();
        session.Name = "Imported session";
        session.Description = string.Empty;
        session.IsLooping = false;
        session.textScript = string.Empty;
        session.TextSubliminalsSettings = new Session.SubliminalSettings();
        session.ImageSubliminalsSettings = new Session.SubliminalSettings();
        return session;
    }
}
