/*
 * Reports whether a tree slot holds an avatar view among its children, and whether that view has a
 * model attached.
 */
using Jalbelio.Base;
using Jalbelio.Utils;
using UnityEngine;
using UnityEngine.EventSystems;


namespace AlraVex
{
    public class TreeAvatarSlotHandler : MHMonoBehaviour
    {

        /// <summary>
        /// Each read searches the children again; the combined check below searches twice.
        /// </summary>
        public bool HasAvatar
        {
            get { return GetAvatarView() != null; }
        }


        public bool HasAvatarAndHasPlayerAttached {
            get { return HasAvatar && GetAvatarView().GetModel() != null; }
        }

        public AvatarView GetAvatarView()
        {
            return GetComponentInChildren<AvatarView>();
        }

    }
}
