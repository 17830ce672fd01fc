// Stand-in for spine-unity (Spine.Unity.SkeletonAnimation, Spine.Unity.Modules.SkeletonRenderSeparator): the component that owns a skeleton
// and its animation state and advances the state every frame. Its data is the text asset skeletonJSON, else Resources "Spine/<object name>",
// else a blank skeleton (as art is a blank placeholder) with a unit's animations Idle, Attack, Hit and Death, each without keys.
using System.Collections.Generic;
using UnityEngine;

namespace Spine.Unity
{
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonAnimation : MonoBehaviour
    {
        public TextAsset skeletonJSON;
        public float timeScale = 1f;
        Skeleton _skeleton;
        AnimationState _state;

        public Skeleton skeleton { get { Initialize(); return _skeleton; } }
        public AnimationState state { get { Initialize(); return _state; } }

        /// <summary>Name of the animation on track 0; setting it plays that animation looped, as the inspector field does.</summary>
        public string AnimationName
        {
            get => state.GetCurrent(0)?.Animation.Name;
            set { if (value != AnimationName) state.SetAnimation(0, value, true); }
        }

        const string blank = "{\"animations\":{\"Idle\":{},\"Attack\":{},\"Hit\":{},\"Death\":{}}}";

        void Initialize()
        {
            if (_state != null) return;
            var json = skeletonJSON != null ? skeletonJSON : Resources.Load<TextAsset>("Spine/" + gameObject.name.Replace("(Clone)", "").Trim());
            var data = json != null && !string.IsNullOrEmpty(json.text) ? SkeletonData.FromJson(json.text) : SkeletonData.FromJson(blank);
            _skeleton = new Skeleton(data);
            _state = new AnimationState(new AnimationStateData(data));
        }

        protected virtual void Update()
        {
            state.Update(Time.deltaTime * timeScale);
            state.Apply(skeleton);
        }
    }
}

namespace Spine.Unity.Modules
{
    [RequireComponent(typeof(MeshRenderer))]
    public class SkeletonPartsRenderer : MonoBehaviour
    {
        public MeshRenderer MeshRenderer => GetComponent<MeshRenderer>();
    }

    public class SkeletonRenderSeparator : MonoBehaviour
    {
        public List<SkeletonPartsRenderer> partsRenderers = new List<SkeletonPartsRenderer>();
    }
}
