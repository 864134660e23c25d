using System;
using ElroDex.Core;
using ElroDex.UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ElroDex.Splash
{
    public class SplashManager : MonoBehaviour
    {
        [SerializeField][FormerlySerializedAs("loadingBar")] private Slider _loadingBar;

        private void Start()
        {
            // 서버에 핑을 보내 응답이 오면 로딩 씬으로 넘어감
            if (GS.instance.IsInternetAvailable())
            {
                LoadAfterRandomTime();
            }
            // 서버에 핑을 보냈으나 응답이 오지 않는다면 로딩 씬으로 넘어가지 않고
            // 인터넷 연결 상태 확인을 요청하는 UI를 띄움
            else
            {
                var internetAlertPopup = Instantiate(GS.instance.InternetAlertPopup, transform);
                var internetAlertManager = internetAlertPopup.GetComponent<InternetAlertManager>();
                // Without a connection, loading waits until the popup reports a successful
                // reconnect.
                internetAlertManager.OnReconnectSuccess = () => { LoadAfterRandomTime(); };
            }
        }

        private async Awaitable LoadAfterRandomTime()
        {
            // 해당 로직 제거 시 splash가 초고속으로 넘어가서 애니메이션도 안보임
            // 랜덤한 시간을 얻는 이유는 로딩이 항상 일정해보이기 않기 위함
            var targetTime = UnityEngine.Random.Range(5f, 10f);
            var time = 0f;
            while (time < targetTime)
            {
                time += Time.deltaTime;
                // The timer still runs and the dashboard still loads when no slider is assigned.
                if (_loadingBar != null)
                {
                    // Elapsed time over target time, so the bar fills in step with the delay; the
                    // loop ends the frame time reaches the target.
                    _loadingBar.value = time / targetTime;
                }

                try
                {
                    // destroyCancellationToken throws once this object is destroyed, so leaving
                    // the screen mid-fill returns here and the dashboard is never loaded.
                    await Awaitable.NextFrameAsync(destroyCancellationToken);
                }
                catch(OperationCanceledException)
                {
                    return;
                }
            }

            // The "Dash" scene must be in the build settings for this load to succeed.
            SceneManager.LoadSceneAsync(SceneNames.Dash);
        }
    }
}
