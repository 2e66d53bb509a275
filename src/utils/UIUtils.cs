/*
 * Provides shared dialog open and close animations built on DOTween, plus a lookup that finds or
 * creates a Canvas for a transform. The open and close helpers take the same node, dimming shadow
 * Image and dialog transform.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.SceneManagement;

//一些工具方法
namespace utils
{
    public class UIUtils
    {
        public const float openTime = 0.2f;
        public const float closeTime = 0.1f;
        
        public static void addShowAction(GameObject in_Node, Image in_Shadow, Transform in_Dialog)
        {
            in_Node.SetActive(true);
            // The shadow keeps its color and gets alpha 0.25 at once; only the dialog is animated
            // on open.
            in_Shadow.color = new Color(in_Shadow.color.r, in_Shadow.color.g, in_Shadow.color.b, 0.25f);
            in_Dialog.localScale = Vector3.zero;
            Tweener tween = in_Dialog.DOScale(1, openTime).SetEase(Ease.OutBack);
            // The dialog scales from zero to full size in 0.2 s with a slight OutBack overshoot;
            // SetUpdate(true) ignores Time.timeScale, so the animation also plays while the game
            // is paused.
            tween.SetUpdate(true);
        }

        public static void addCloseAction(GameObject in_Node, Image in_Shadow, Transform in_Dialog)
        {
            Sequence seq = DOTween.Sequence();
            seq.Append(in_Dialog.DOScale(0, closeTime));
            // Join runs the shadow fade alongside the shrink; the node is deactivated only after
            // both finish.
            seq.Join(DOTween.ToAlpha(() => { return in_Shadow.color;}, c => { in_Shadow.color = c; }, 0, closeTime));
            seq.AppendCallback(() => { in_Node.SetActive(false); });
            seq.SetUpdate(true);
            seq.Play();
        }

        public static Canvas findCanvas(Transform in_Trans)
        {
            var tmp_Trans = in_Trans;
            while (tmp_Trans != null)
            {
                // Walks up from the transform itself to the nearest ancestor with an enabled
                // Canvas.
                if (null != tmp_Trans.GetComponent<Canvas>() && tmp_Trans.GetComponent<Canvas>().enabled)
                {
                    break;
                }

                tmp_Trans = tmp_Trans.parent;
            }

            if(null == tmp_Trans)
            {
                GameObject root = null ;
                GameObject[] gs = SceneManager.GetActiveScene().GetRootGameObjects();
                for (int i = 0; i < gs.Length; ++i)
                {
                    // With no break, the last active root that has an enabled Canvas wins.
                    if (gs[i].activeSelf && null != gs[i].GetComponent<Canvas>() && gs[i].GetComponent<Canvas>().enabled)
                    {
                        root = gs[i];
                    }
                }

                if(null == root)
                {
                    // With none found, a new root object with a Canvas is created and returned.
                    root = new GameObject("Canvas", typeof(Canvas));
                }
                tmp_Trans = root.transform;
            }
           
            return tmp_Trans.GetComponent<Canvas>();
        }
    }
}
