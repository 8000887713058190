// Stand-in for I2 Localization's component (I2.Loc.Localize): holds the term of the text on its
// object. The game translates texts itself, so the component changes nothing.
using UnityEngine;

namespace I2.Loc
{
    public class Localize : MonoBehaviour
    {
        [SerializeField]
        private string m_term;

        public string Term
        {
            get { return m_term; }
            set { m_term = value; }
        }
    }
}
