// Stand-in for NaughtyAttributes: the inspector attribute this game uses.
using UnityEngine;

namespace NaughtyAttributes
{
    public class ShowIfAttribute : PropertyAttribute
    {
        public ShowIfAttribute(string condition, bool value) { }
    }
}
