using Tweening;
using UnityEngine;

namespace MELROREN.Effects {
    /// <summary>
    /// While its GameObject is active, spawns a flying coin (or diamond) at its own position every
    /// spawnInterval seconds of game time, the first one at once. Each coin goes under the target
    /// parent, plays its Tweener (which flies it to the counter in the GUI) and is destroyed when
    /// the tweener finishes.
    /// </summary>
    public class CoinToGUISpawner : MonoBehaviour {
        [SerializeField]
        private Tweener coinPrefab;

        [SerializeField]
        private float spawnInterval = 0.1f;

        [SerializeField]
        private RectTransform targetParent;

        private float _untilNextSpawn;

        public void SetTargetParent(RectTransform parent) {
            targetParent = parent;
        }

        protected void OnEnable() {
            _untilNextSpawn = 0f;
        }

        protected void Update() {
            _untilNextSpawn -= Time.deltaTime;
            // A long frame spawns every coin it covered, so the rate does not depend on frames.
            while (_untilNextSpawn <= 0f) {
                Spawn();
                _untilNextSpawn += Mathf.Max(spawnInterval, 0.001f);
            }
        }

        private void Spawn() {
            Transform parent = targetParent != null ? targetParent : transform;
            Tweener coin = Instantiate(coinPrefab, parent);
            coin.transform.position = transform.position;
            coin.gameObject.SetActive(true);
            coin.enabled = true;
            coin.FinishedPlaying += OnCoinArrived;
            coin.Play();
        }

        private void OnCoinArrived(Tweener coin) {
            coin.FinishedPlaying -= OnCoinArrived;
            Destroy(coin.gameObject);
        }
    }
}
