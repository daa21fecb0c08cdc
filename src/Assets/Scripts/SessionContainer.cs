/*
 * Holds one session's menu descriptor and passes it to a SessionInfoPresenter. The constructor
 * takes the title and description from a Session, sets an empty filename, and leaves Icon and
 * isStandAloneScene at their defaults.
 */
using UnityEngine;

public class SessionContainer : MonoBehaviour {
    [System.Serializable]
    public class SessionDescriptor
    {
        public string filename;
        public string Title;
        [TextArea(3, 10)]
        public string Description;
        public Sprite Icon;
        public bool isStandAloneScene;
    }

    public SessionDescriptor session;

    public SessionContainer(Session sessionInfos)
    {
        this.session = new SessionDescriptor();
        this.session.Title = sessionInfos.Name;
        this.session.Description = sessionInfos.Description;
        this.session.filename = string.Empty;
    }

    public void SetInfoToSessionPresenter(SessionInfoPresenter sip)
    {
        sip.SetInfo(session);
    }
}
