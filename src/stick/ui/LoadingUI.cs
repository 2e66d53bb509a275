/*
 * Runs the loading screen. It shows the logo for GameMainUI.gameid, copies the SQLite databases
 * and level XML from StreamingAssets to persistentDataPath, rebuilds the game database when its
 * stored version differs from the app's, and preloads the musics and Prefabs resource folders.
 * Awake starts two coroutines side by side. delayLoadRes sets dataIsLoad and then starts
 * delayUpdateDatabase, which sets isUpdated. Update polls both flags and the resource requests,
 * and once all are done and two seconds have passed it loads MainScene and creates the Server and
 * XMLConfigure singletons.
 */
using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Timers;
using System.Xml.XPath;
using Mono.Data.Sqlite;
using stick.dao;
using UnityEngine;
using UnityEngine.SceneManagement;



namespace stick.ui
{
    public class LoadingUI : MonoBehaviour
    {
        private readonly string[] folders = new string[] {"musics","Prefabs" };
        /// <summary>
        /// Holds one request per entry in folders, filled in order by delayLoad; Update counts a
        /// null slot as unfinished.
        /// </summary>
        private ResourceRequest[] resRequests;
        private string sceneName = "MainScene";

        private bool dataIsLoad;
        private bool isUpdated;

        public GameObject[] logo;
        private float elapseTime;

        
        private LoadingUI()
        {
            this.resRequests = new ResourceRequest[folders.Length];
        }

        void Start()
        {
            // Only the logo whose index equals the game id is activated; an id outside the array
            // hides them all.
            for (int i = 0; i < logo.Length; i++)
            {
                if (getGameId() == i)
                {
                    logo[i].SetActive(true);
                }
                else
                {
                    logo[i].SetActive(false);
                }
            }
        }


        public int getGameId()
        {
            return GameMainUI.gameid;
        }


        void Awake()
        {
            GameTmpConfigure p_nGameTmpConfigure = GameTmpConfigure.getInstance();
            // The quit handler that destroys the Server is added only when isFirstEnterGame
            // reports true.
            if(p_nGameTmpConfigure.isFirstEnterGame())
            {
                Application.quitting += ()=>{
                    Server.destroyInstance();
                };
                p_nGameTmpConfigure.enterGame();
            }

            //load resource
            StartCoroutine(this.delayLoadRes());
            //load folder
            StartCoroutine(this.delayLoad());
        }

        private IEnumerator delayLoad()
        {
            for(var i=0;i<this.folders.Length;i++)
            {
                // Folders load one after another: the request for Prefabs starts only when musics
                // is done.
                resRequests[i] = Resources.LoadAsync(folders[i]);
                yield return resRequests[i];
            }
            
        }
        
        /// <summary>
        /// The filename is appended to both paths as given, so it needs a leading slash. An
        /// existing destination is kept unless bOverride is set; in that case it is deleted and
        /// copied again.
        /// </summary>
        private IEnumerator asyncMoveFromStreamingAssetsToPersistent(string filename,bool bOverride=false)
        {
            string src = Application.streamingAssetsPath + filename;
            string dst= Application.persistentDataPath + filename;
            bool isAlreadyExist = System.IO.File.Exists(dst);
            if (isAlreadyExist && !bOverride)
            {
                yield return null;
            }
            else
            {
                if (bOverride && isAlreadyExist)
                {
                    File.Delete(dst);
                }
                WWW filewww = new WWW(src);
                yield return filewww;
                System.IO.File.WriteAllBytes(dst, filewww.bytes);
                filewww.Dispose();
                filewww = null;
            }
        }
        private IEnumerator delayLoadRes()
        {
            //StreamingAsset can not get by os direct function because it may be a file compressed when pack.
            string gameDbPath = Application.persistentDataPath + "/stickwar.db";
            string xmlpath = Application.persistentDataPath + "/game_level_configure.xml";
            // Both databases are copied only when the game database is missing, so a fresh install
            // gets the bundled user database too. An existing game database leaves both files
            // untouched here.
            if (!System.IO.File.Exists(gameDbPath))
            {
                WWW dbwww = new WWW(Application.streamingAssetsPath + "/stickwar.db");
                yield return dbwww;
                System.IO.File.WriteAllBytes(gameDbPath, dbwww.bytes);
                dbwww.Dispose();
                dbwww = null;
                WWW userdbwww = new WWW(Application.streamingAssetsPath + "/stickwar_user.db");
                yield return userdbwww;
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/stickwar_user.db", userdbwww.bytes);
                userdbwww.Dispose();
                userdbwww = null;
            } 
            //always override data xml
            if (System.IO.File.Exists(xmlpath))
            {
                System.IO.File.Delete(xmlpath);
            }
            WWW xmlwww = new WWW(Application.streamingAssetsPath + "/game_level_configure.xml");
            yield return xmlwww;
            System.IO.File.WriteAllBytes(xmlpath, xmlwww.bytes);
            xmlwww.Dispose();
            xmlwww = null;
            // dataIsLoad is set only after the XML is written, and the version check starts only
            // once the copies above exist.
            dataIsLoad = true;
            StartCoroutine(this.delayUpdateDatabase());
        }

        private IEnumerator delayUpdateDatabase()
        {
            //DB Version is changed， need update program data
            SQLOperator gameDB_connect = new SQLOperator("URI=file:" + Application.persistentDataPath + "/stickwar.db");

            string dbGameVersion = string.Empty;
            // A missing stickwar table raises SqliteException. The placeholder no_table then goes
            // into the comparison below, so the rebuild runs.
            try {
                IDataReader readerVersion = gameDB_connect.executeQuerySQL("select `GameVersion` from `stickwar`;");
                // If several rows exist the last one read wins; if none exist the version stays
                // empty.
                while (readerVersion.Read())
                {
                    dbGameVersion = readerVersion.GetString(0);
                }
                readerVersion.Dispose();
                readerVersion = null;
            }catch(SqliteException sex){
                Debug.Log(sex.ToString());
                dbGameVersion="no_table";
            }

            
            
            string gameVersion = NativeBridge.Instance.gameVersion;

            // On a mismatch with NativeBridge.gameVersion, the bundled game database replaces the
            // local one. delayLoadRes copies the user database along with any fresh game database.
            // So the migration branch below runs only when a game database already existed with no
            // user database beside it.
            if (dbGameVersion != gameVersion)
            {
                //1.backup user data ,game_progress, relation_progress_upgrade, global_data
                if (!System.IO.File.Exists(Application.persistentDataPath + "/stickwar_user.db"))
                {
                    // The user database starts as the bundled one, which holds the tables; its
                    // default global_data row gives way to the moved one.
                    WWW userwww = new WWW(Application.streamingAssetsPath + "/stickwar_user.db");
                    yield return userwww;
                    System.IO.File.WriteAllBytes(Application.persistentDataPath + "/stickwar_user.db", userwww.bytes);
                    SQLOperator userDB_connect = new SQLOperator("URI=file:" + Application.persistentDataPath + "/stickwar_user.db");
                    userDB_connect.executeUpdateSQL("DELETE FROM `global_data`;");
                    IDataReader reader;
                    //1.1 game_progress
                    reader = gameDB_connect.executeQuerySQL("SELECT `id`,`difficult`,`time`,`upgradePoint`,`currLevel`,`is_unlimited`,`zombies` FROM `game_progress`;");
                    StringBuilder stringBuilder = new StringBuilder(1024);
                    stringBuilder.Append("INSERT INTO `game_progress`(`id`,`difficult`,`time`,`upgradePoint`,`currLevel`,`is_unlimited`,`zombies`) VALUES");

                    List<string> listStrData = new List<string>();
                    
                    while (reader.Read())
                    {
                        // All seven columns are read with GetInt32, so each must hold an integer.
                        listStrData.Add(string.Format("({0},{1},{2},{3},{4},{5},{6})", reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3), reader.GetInt32(4), reader.GetInt32(5), reader.GetInt32(6)));
                    }
                    reader.Dispose();
                    reader = null;
                    for (int i = 0; i < listStrData.Count; i++)
                    {
                        stringBuilder.Append(listStrData[i]);
                        // Rows are joined with commas and the last ends with ";"; with zero rows
                        // nothing is inserted.
                        stringBuilder.Append((i == listStrData.Count - 1) ? ";" : ",");
                    }
                    if (listStrData.Count > 0) userDB_connect.executeUpdateSQL(stringBuilder.ToString());

                    //1.2 global_data
                    reader = gameDB_connect.executeQuerySQL("SELECT `diamond`,`totalLevel`,`prop0`,`prop1`,`prop2`,`prop3`,`prop4`,`prop5`,`prop6`,`prop7` FROM `global_data`;");
                    StringBuilder stringBuilderData = new StringBuilder();
                    stringBuilderData.Append("INSERT INTO `global_data`(`diamond`,`totalLevel`,`prop0`,`prop1`,`prop2`,`prop3`,`prop4`,`prop5`,`prop6`,`prop7`) VALUES");
                    listStrData.Clear();
                    while (reader.Read())
                    {
                        listStrData.Add(string.Format("({0},{1},{2},{3},{4},{5},{6},{7},{8},{9})",
                            reader.GetInt32(0),
                            reader.GetInt32(1),
                            reader.GetInt32(2),
                            reader.GetInt32(3),
                            reader.GetInt32(4),
                            reader.GetInt32(5),
                            reader.GetInt32(6),
                            reader.GetInt32(7),
                            reader.GetInt32(8),
                            reader.GetInt32(9)
                        ));
                    }
                    reader.Dispose();
                    reader = null;
                    for (int i = 0; i < listStrData.Count; i++)
                    {
                        stringBuilderData.Append(listStrData[i]);
                        stringBuilderData.Append((i == listStrData.Count - 1) ? ";" : ",");
                    }
                    if (listStrData.Count > 0) userDB_connect.executeUpdateSQL(stringBuilderData.ToString());

                    //1.3 relation_progress_upgrade
                    reader = gameDB_connect.executeQuerySQL("SELECT `id`,`progress_id`,`upgrade_id`,`upgrade_level` FROM `relation_progress_upgrade`;");
                    StringBuilder stringBuilderU = new StringBuilder();
                    stringBuilderU.Append("INSERT INTO `relation_progress_upgrade`(`id`,`progress_id`,`upgrade_id`,`upgrade_level`) VALUES");
                    listStrData.Clear();
                    while (reader.Read())
                    {
                        listStrData.Add(string.Format("({0},{1},{2},{3})", reader.GetInt32(0), reader.GetInt32(1), reader.GetInt32(2), reader.GetInt32(3)));
                    }
                    reader.Dispose();
                    reader = null;
                    for (int i = 0; i < listStrData.Count; i++)
                    {
                        stringBuilderU.Append(listStrData[i]);
                        stringBuilderU.Append((i == listStrData.Count - 1) ? ";" : ",");
                    }
                    if (listStrData.Count > 0) userDB_connect.executeUpdateSQL(stringBuilderU.ToString());

                    userDB_connect.closeDB();
                    userDB_connect = null;
                }


                //2.close database,delete file, re_move file by find path in asset folder
                gameDB_connect.closeDB();
                gameDB_connect = null;

                yield return new WaitForSeconds(0.1f);

                File.Delete(Application.persistentDataPath+ "/stickwar.db");
                WWW updatedb = new WWW(Application.streamingAssetsPath + "/stickwar.db");
                yield return updatedb;
                // The fresh copy from the bundle is stamped with the current version, so later
                // launches skip this branch until the version changes.
                System.IO.File.WriteAllBytes(Application.persistentDataPath + "/stickwar.db", updatedb.bytes);

                gameDB_connect = new SQLOperator("URI=file:" + Application.persistentDataPath + "/stickwar.db");
                // Single quotes are doubled and a null version becomes empty, so the SQL literal
                // stays well formed.
                gameDB_connect.executeUpdateSQL(string.Format("UPDATE `stickwar` set `GameVersion`='{0}';",(gameVersion ?? string.Empty).Replace("'", "''")));
            }
            
            // Reached on both paths: it closes whichever connection is open, either the original
            // or the re-opened one.
            gameDB_connect.closeDB();
            gameDB_connect = null;

            yield return null;

            // Tells Update the version check has finished.
            isUpdated = true;
        }

        void Update()
        {
            elapseTime += Time.deltaTime;
            bool bShowAni = true;
            // Every slot must hold a finished request; one unfinished or null slot keeps the
            // animation flag false.
            foreach (ResourceRequest res in this.resRequests)
            {
                if (null == res || !res.isDone )
                {
                    bShowAni = false;
                    break;
                }
            }
            if (this.dataIsLoad && this.isUpdated && bShowAni && elapseTime > 2)
            {
                // Pushing elapseTime far below zero keeps the condition false for about 100000
                // seconds, so the scene load is started only once.
                elapseTime = -100000;
                SceneManager.LoadSceneAsync(this.sceneName);
                // Calling getInstance here creates the Server and XMLConfigure singletons, if they
                // don't exist yet, only after the databases and XML are in place.
                Server.getInstance();
                XMLConfigure.getInstance();
            }
        }
    }
}
