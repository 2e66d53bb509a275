using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using stick.dao;
using utils;

namespace stick.weapon
{
    public class ArrowManager : MonoBehaviour
    {
        const float gravity = 9.8f;
        const float maxTheta = Mathf.PI / 2.0f;
        const float minTheta = -Mathf.PI / 2.0f;
        const float deltaTheta = Mathf.PI / 900;
        readonly float[] velocitys = new float[] { 30 };
        [SerializeField]
        GameObject prefabArrow;
        Queue<Arrow> arrows = new Queue<Arrow>();
        Dictionary<float, ParabolaList> dic_parabola;
        Dictionary<float, BorderList> dic_border;

        public static ArrowManager Instance { get; private set; }

        void Awake()
        {
            Instance = this;
            dic_parabola = new Dictionary<float, ParabolaList>();
            dic_border = new Dictionary<float, BorderList>();
            StartCoroutine(loadParabolaConfig());
        }

        public float getTheta(Vector3 src, Vector3 dst, float arrowSpeed, Vector3 aimVelocity)
        {
            Vector3 p = dst - src;
            p.x = Mathf.Sqrt(p.x * p.x + p.z * p.z);
            p.z = 0;
            float theta = 0.0f;
            if (isInRange(p, arrowSpeed, out theta))
            {
                Vector3 aimPos = predictPosition(dst - src, aimVelocity, arrowSpeed);
                aimPos.x = Mathf.Sqrt(aimPos.x * aimPos.x + aimPos.z * aimPos.z);
                aimPos.z = 0;
                theta = getParabolaTheta(aimPos, arrowSpeed);
            }
            else
            {
                Debug.Log("out of range");
            }
            return theta;
        }

        Vector3 predictPosition(Vector3 aimPos, Vector3 aimVelocity, float arrowSpeed)
        {
            float vAimSpeed = aimVelocity.magnitude;
            float timeMin = 0.0f;
            float timeMax = aimPos.magnitude / Mathf.Abs(arrowSpeed - vAimSpeed);
            float dt = (timeMax - timeMin) / 511;
            float halft = 0.0f;
            ParabolaList parabolaList = dic_parabola[arrowSpeed];
            while (timeMin + 0.000001f < timeMax)
            {
                halft = (timeMin + timeMax) / 2;
                Vector3 p1 = aimPos + aimVelocity * halft;
                p1.x = Mathf.Sqrt(p1.x * p1.x + p1.z * p1.z);
                p1.z = 0;
                float theta = getParabolaTheta(p1, arrowSpeed);
                float t = p1.x / (arrowSpeed * Mathf.Cos(theta));
                if (t > halft)
                {
                    timeMin = halft + dt;
                }
                else
                {
                    timeMax = halft;
                }
            }

            return aimPos + aimVelocity * (timeMin - dt + 0.000001f);
        }

        bool isInRange(Vector3 p, float velocity, out float theta)
        {
            BorderList borderList = dic_border[velocity];
            float maxx = velocity * velocity / gravity;
            if (0 <= p.x && p.x <= maxx)
            {
                int index = (int)((p.x - borderList.startX) / borderList.deltaX);

                if (p.y < borderList.borders[index].low)
                {
                    theta = (float)borderList.borders[index].theta_low;
                    return false;
                }
                else if (p.y > borderList.borders[index].high)
                {
                    theta = (float)borderList.borders[index].theta_high;
                    return false;
                }
                theta = 0.0f;
                return true;
            }
            theta = Mathf.PI / 4.0f;
            return false;
        }

        float getParabolaTheta(Vector3 p, float velocity)
        {
            ParabolaList parabolaList = dic_parabola[velocity];
            int low = 0;
            int high = parabolaList.parabolas.Count;
            int mid = low;
            while (low < high)
            {
                mid = (low + high) >> 1;
                Parabola parabola = parabolaList.parabolas[mid];
                double y = (parabola.a * p.x + parabola.b) * p.x;
                if (p.y < y)
                {
                    high = mid;
                }
                else
                {
                    low = mid + 1;
                }
            }
            mid = low - 1;
            return (float)(mid * parabolaList.deltaTheta + parabolaList.startTheta);
        }

        float square(float x)
        {
            return x * x;
        }

        public Arrow createArrow()
        {
            if (arrows.Count == 0)
            {
                GameObject obj = Instantiate(prefabArrow);
                Arrow arrow = obj.GetComponent<Arrow>();
                arrow.arrowManager = this;
                return arrow;
            }
            return arrows.Dequeue();
        }

        public void collectionArrow(Arrow arrow)
        {
            arrow.transform.SetParent(transform);
            arrows.Enqueue(arrow);
        }


        IEnumerator loadParabolaConfig()
        {
            string full_filename =
            #if UNITY_EDITOR
                Application.dataPath + @"/StreamingAssets/parabola_predict.bin";
            #else
                Application.streamingAssetsPath + @"/parabola_predict.bin";
            #endif


            WWW res = new WWW(full_filename);
            yield return res;

            int currIndex = 0;
            int vCnt = Utils.getInt32(res.bytes, ref currIndex);

            for (int i = 0; i < vCnt; ++i)
            {
                float v = Utils.getFloat(res.bytes, ref currIndex);
                ParabolaList parabolaList;
                ParabolaList.FromBytes(out parabolaList, res.bytes, ref currIndex);
                dic_parabola.Add(v, parabolaList);


                BorderList borderList;
                BorderList.FromBytes(out borderList, res.bytes, ref currIndex);
                dic_border.Add(v, borderList);
            }
            res.Dispose();
        }

    }
}
