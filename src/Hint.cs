/*
 * Shows a random localized hint each time the object is enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Balancity
{
    public class Hint : MonoBehaviour
    {
       [SerializeField] Text m_text;

        private const string HintsTermPrefix = "hints/hint";

        [SerializeField] private int m_hintsCount = 15;

        void OnEnable()
        {
            var random = new System.Random();
            // Next(15) returns 0 to 14, giving terms hints/hint00 to hints/hint14.
            int rand_number = random.Next(m_hintsCount);
            string term = HintsTermPrefix + rand_number.ToString("00");

            
            string hint = I2.Loc.LocalizationManager.GetTermTranslation(term);
            m_text.text = hint;
        }
    }
}
