/*
 * Groups one skill entry's UI pieces: two buttons, a shadow image and a counts text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using stick.dao;

namespace stick
{
    struct SkillItem
    {
        public Button btnRoot;
        public Image shadow;
        public Button btnCancel;
        public Text textCounts;
    }

}
