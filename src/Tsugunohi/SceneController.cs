/*
 * Loads game scenes additively in the order of the sceneNames list set on the component. On start
 * it loads the first listed scene unless the active scene is listed or its path contains
 * DebugScenes. Each later load unloads the active scene, loads the target, makes it active and
 * frees unused assets, and nowSceneIndex tracks the position in the list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

namespace Net.NorroLor.Tsugunohi
{
    public class SceneController : MonoBehaviour
    {
        /// <summary>
        /// Build Settingsに登録されたシーン名のリストを返す
        /// </summary>
        /// <returns>シーン名のリスト</returns>
        public static string[] SceneNames()
        {
            List<string> sceneNames = new List<string>();

            for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
            {
                string scenePath = SceneUtility.GetScenePathByBuildIndex(i);
                string sceneName = Path.GetFileName(scenePath);

                // .unityは除外
                sceneName = sceneName.Split('.')[0];
                sceneNames.Add(sceneName);
            }

            return sceneNames.ToArray();
        }

        public List<string> sceneNames = new List<string>();

        private int nowSceneIndex = 0;

        /// <summary>
        /// ゲームプレイ時、最初から起動するシーンのインデックス
        /// </summary>
        private IEnumerator Start()
        {
            // Gives -1 when the active scene is not in sceneNames, and that value decides below
            // whether a scene is loaded.
            nowSceneIndex = sceneNames.FindIndex(s => s == SceneManager.GetActiveScene().name);

            // activeSceneがDebugScene以外で、かつnowSceneIndexが-1の場合、
            // メインゲームシーンをロードする

            var path = SceneManager.GetActiveScene().path;
            bool isDebugging = path.Contains("DebugScenes");

            if (nowSceneIndex == -1 && !isDebugging)
            {
                nowSceneIndex = 0;
                var async = SceneManager.LoadSceneAsync(sceneNames[nowSceneIndex], LoadSceneMode.Additive);
                yield return new WaitUntil(() => async.isDone);
                // Making the loaded scene active matters, because LoadScene later unloads whatever
                // scene is active.
                SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneNames[nowSceneIndex]));
                Resources.UnloadUnusedAssets();
            }
        }

        /// <summary>
        /// ゲームオーバーの時にやりなおしたり、ほかのシーンに行くときに実行すればうまくやってくれる
        /// </summary>
        public IEnumerator LoadNextScene()
        {
            // currentをインクリメント
            nowSceneIndex++;


            // The index rises before this check, so past the end it stays at Count, e.g. with
            // three scenes index 2 becomes 3 and nothing loads.
            if (nowSceneIndex >= sceneNames.Count)
            {
                Debug.LogError("次のシーンは登録されていません。");
                yield break;
            }

            yield return StartCoroutine(LoadScene(sceneNames[nowSceneIndex]));
        }


        public IEnumerator LoadSceneByName(string sceneName)
        {
            yield return StartCoroutine(LoadScene(sceneName));

            // An unlisted name still loads but sets the index to -1, so the next LoadNextScene
            // loads sceneNames[0].
            nowSceneIndex = sceneNames.FindIndex(n => n == sceneName);
        }

        private IEnumerator LoadScene(string sceneName)
        {
            // activeSceneを取得
            var beforeActiveScene = SceneManager.GetActiveScene();

            // activeSceneを削除
            // メインスレッドで実行することで、強制的に実行
            SceneManager.UnloadSceneAsync(beforeActiveScene);

            // 指定したシーンが登録されているか確認
            if (sceneNames.Find(n => n == sceneName) == null)
            {
                // An unlisted name is only logged, and the load below is still attempted.
                Debug.LogError(sceneName + "のシーンは登録されていません。");
            }


            // The unload above is started but not awaited, so it runs alongside this load.
            var async = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
            yield return new WaitUntil(() => async.isDone);
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(sceneName));
            Resources.UnloadUnusedAssets();
        }
    }
}
