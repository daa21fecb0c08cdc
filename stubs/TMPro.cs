// Stands in for TextMesh Pro (TMPro): TextMeshProUGUI and TextMeshPro with text and alpha. Nothing is
// drawn: the text a user would see is printed to standard output, "[object name] text", in the frame after
// it is set or its object becomes active (a button labelled with its own name: "[name]").
using System;
using UnityEngine;

namespace TMPro
{
    public class TMP_Text : MonoBehaviour
    {
        [SerializeField] string m_text = "";
        public float alpha = 1;
        bool shown;

        public string text
        {
            get { return m_text; }
            set
            {
                shown = shown && value == m_text;
                m_text = value;
            }
        }

        void OnEnable()
        {
            shown = false;
        }

        void Update()
        {
            if (!shown && !string.IsNullOrEmpty(m_text))
            {
                shown = true;
                Console.WriteLine(name == m_text ? "[" + name + "]" : "[" + name + "] " + m_text);
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text { }
}
