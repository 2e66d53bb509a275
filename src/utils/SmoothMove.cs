/*
 * Drives the main camera from drag input in one of two modes. In SmoothMove mode a drag pans the
 * camera along x, clamped to ±42. While the drag lasts, Update samples camera x and time into two
 * cycle arrays of capacity 8. When the drag ends, a least-squares fit of position against time
 * gives a release speed that Update lets decay, so the camera glides. In DrawLine mode the drag's
 * start and current points are drawn as a thin black line.
 */
using dsa;
using UnityEngine;
using UnityEngine.EventSystems;

namespace utils
{
    /*
     用来平滑移动摄像机以显示游戏地图的全貌.    
     */

    [RequireComponent(typeof(LineRenderer))]
    public class SmoothMove : MonoBehaviour,
            IDragHandler,
            IBeginDragHandler,
            IEndDragHandler,
            ICancelHandler,
            IPointerDownHandler
    {
        //工作模式
        public enum WorkMode
        {
            SmoothMove, //移动摄像机以显示游戏地图的全貌
            DrawLine    //绘出休眠的木棒
        }

        private LineRenderer lineRenderer;     //绘制木棒用到工具对象
        private readonly Color LineColor = Color.black;       //线的颜色
        private WorkMode workMode;            //当前的工作模式

        private Vector3 startPos;              //起始点
        private Vector3 endPos;                //终点
        /// <summary>
        /// Sentinel meaning no point is set; Update draws a line only when neither endpoint equals
        /// it.
        /// </summary>
        private readonly Vector3 invalidPos = new Vector3(3000, 3000, 3000); //一个无效的值

        private const float mapWidth = 86;     //游戏地图的宽度
        private const float cameraXRange = 42; //演示游戏地图时,摄像机的最大x轴运动范围
        private float width_MapInCamera = 10;  //摄像机中实际显示area的距离

        private bool isDrag;                   //判断界面上是否正在拖动
        private float xSpeed;                  //当isDrag为false时,摄像机在X轴方向的移动速度
        private const float acceleration = 0.8f;    //加速度
        

        //切换工作状态
        public void changeWorkMode(WorkMode mode)
        {
            workMode = mode;
            // Entering SmoothMove hides the line and clears both endpoints; entering DrawLine
            // keeps the existing state.
            if (workMode == WorkMode.SmoothMove)
            {
                lineRenderer.positionCount = 0;
                startPos = invalidPos;
                endPos = invalidPos;
            }
        }

        //初始化
        void Awake()
        {
            //计算在地面上显示的area的宽度
            float area_dis = 10.0f;
            RaycastHit hit;
            var cam_trans = Camera.main.transform;//获得主摄像机
            // Casts from the camera along its view direction up to 100 units against the Floor
            // layer only; on a miss the 10-unit default stands.
            if (Physics.Raycast(cam_trans.position, cam_trans.forward, out hit, 100, 1 << LayerMask.NameToLayer("Floor")))
            {
                area_dis = hit.distance;
            }
            // Width at distance d is 2·tan(fov/2)·d; for example, fov 60° at d 10 gives about
            // 11.55 units.
            float fov = Camera.main.fieldOfView;
            // fieldOfView is in degrees and Mathf.Tan takes radians.
            width_MapInCamera = 2 * Mathf.Tan(fov / 2 * Mathf.Deg2Rad) * area_dis;

            //初始化属性
            lineRenderer = GetComponent<LineRenderer>();
            lineRenderer.positionCount = 0;
            lineRenderer.startWidth = 0.01f;
            lineRenderer.endWidth = 0.01f;
            lineRenderer.startColor = this.LineColor;
            lineRenderer.endColor = this.LineColor;
            lineRenderer.useWorldSpace = true;


            startPos = invalidPos;
            endPos = invalidPos;
            // Runs after lineRenderer is assigned because changeWorkMode writes its positionCount.
            changeWorkMode(WorkMode.SmoothMove);
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // A touch stops any remaining glide at once.
            isDrag = true;
            xSpeed = 0;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // Depth nearClipPlane + 1 places the point one unit beyond the near plane, so the line
            // lies inside the view.
            startPos = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, Camera.main.nearClipPlane + 1));
            isDrag = true;
            xSpeed = 0;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (this.workMode == WorkMode.DrawLine)
            {
                endPos = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, Camera.main.nearClipPlane + 1));
            }
            else
            {
            
                // Pixel delta is scaled to world units and negated so the map follows the finger;
                // for example, delta.x −100 px on a 1000 px screen with width 11.55 gives dir
                // +1.155.
                float dir = -eventData.delta.x * width_MapInCamera / Screen.width;
                Vector3 curr_pos = Camera.main.transform.position;
                // Clamps the step so camera x stays within ±cameraXRange; for example, from x 41.5
                // a step of 1.155 shrinks to 0.5 and ends at 42.
                if (curr_pos.x + dir < -cameraXRange)
                {
                    dir = -cameraXRange - curr_pos.x;
                }

                if (curr_pos.x + dir > cameraXRange)
                {
                    dir = cameraXRange - curr_pos.x;
                }

                Camera.main.transform.Translate(Vector3.right * dir);
            }
            isDrag = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dealEndDrag();
        }

        public void OnCancel(BaseEventData eventData)
        {
            dealEndDrag();
            Debug.Log("SmoothMove.OnCancel()" + eventData);
        }

        private void dealEndDrag()
        {
            startPos = invalidPos;
            endPos = invalidPos;
            isDrag = false;

            // Samples are cleared so the next drag's fit uses only its own frames.
            float[] camPos = _camPos.get();
            _camPos.clear();

            float[] caTime = _caTime.get();
            _caTime.clear();

            // With accumulate folding each array from 0 by addition, these are the mean camera x
            // and the mean time.
            var cam_average = hop.accumulate<float>(camPos, 0.0f, (float a, float b) => { return a + b; }) / camPos.Length;
            var tm_average = hop.accumulate<float>(caTime, 0.0f, (float a, float b) => { return a + b; }) / caTime.Length;
            var cov = 0.0f;
            for (int i = 0; i < camPos.Length; ++i)
            {
                cov += ((camPos[i] - cam_average) * (caTime[i] - tm_average));
            }

            // Sum of squared time deviations; cov/var is the least-squares slope of x over time.
            // For example, x 0,1,2 at t 0,0.5,1 gives cov 1, var 0.5 and speed 2 units per second.
            var var = hop.accumulate<float>(caTime, 0.0f, (float a, float b) =>
            {
                return a + (b - tm_average) * (b - tm_average);
            });
            xSpeed = cov / var;
        }

        private static AccumulateFunc<float> gx = (float a, float b) => { return a + b; };
        private static AccumulateFunc<float> gy = (float a, float b) => { return a + (b - gx(a, b)) * (b - gx(a, b)); };
        private const int C_CAPACITY = 8;
        private CycleArray<float> _caTime = new CycleArray<float>(C_CAPACITY, float.MinValue);
        private CycleArray<float> _camPos = new CycleArray<float>(C_CAPACITY, float.MinValue);
        
        void Update()
        {
            switch (workMode)
            {
                case WorkMode.DrawLine:
                    {
                        // dealEndDrag resets both endpoints, so the line shows only while a drag
                        // is under way.
                        if (startPos == invalidPos || endPos == invalidPos)
                        {
                            lineRenderer.positionCount = 0;
                        }
                        else
                        {
                            lineRenderer.positionCount = 2;
                            lineRenderer.SetPosition(0, startPos);
                            lineRenderer.SetPosition(1, endPos);
                        }

                        break;
                    }
                case WorkMode.SmoothMove:
                    {

                        lineRenderer.positionCount = 0;

                        // Each frame of a drag records camera x with real time, feeding the fit in
                        // dealEndDrag.
                        if (isDrag)
                        {
                            _camPos.add(Camera.main.transform.position.x);
                            _caTime.add(Time.realtimeSinceStartup);
                        }
                        else if (Mathf.Abs(xSpeed) > 0.05f)
                        {
                            // Speed shrinks by 8% per frame regardless of frame time, and the
                            // glide stops once |xSpeed| reaches 0.05; from 10 this takes about 64
                            // frames.
                            xSpeed = Mathf.Lerp(xSpeed, 0, 0.08f);
                            float dir = xSpeed * Time.deltaTime;


                            Vector3 curr_pos = Camera.main.transform.position;
                            if (curr_pos.x + dir < -cameraXRange)
                            {
                                dir = -cameraXRange - curr_pos.x;
                            }

                            if (curr_pos.x + dir > cameraXRange)
                            {
                                dir = cameraXRange - curr_pos.x;
                            }
                            Camera.main.transform.Translate(Vector3.right * dir);
                        }
                        break;
                    }
            }
        }
    }
}
