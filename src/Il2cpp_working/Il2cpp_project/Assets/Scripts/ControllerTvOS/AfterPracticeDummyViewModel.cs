using System.Collections;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Navigation;

namespace AlraVex
{
    /// <summary>
    /// After Practice Dummy ViewModel
    /// </summary>
    public class AfterPracticeDummyViewModel : MHMonoBehaviour, IModalEventListener
    {
        /// <summary>
        /// 模态框附加
        /// </summary>
        /// <param name="e"></param>
        public void AtModalAttach(ModalChannel.AtModalAttach e)
        {

        }
        
        /// <summary>
        /// 模态框展示
        /// </summary>
        /// <param name="e"></param>
        public void AtModalShow(ModalChannel.AtModalShow e)
        {
            // This modal has no UI work. Showing it only leads to a navigation reset.
            StartCoroutine(ResetWithDelay());
        }
        
        /// <summary>
        /// 模态框点击
        /// </summary>
        /// <param name="e"></param>
        public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
        {

        }

        /// <summary>
        /// 模态框关闭
        /// </summary>
        /// <param name="e"></param>
        public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
        {

        }

        /// <summary>
        /// 模态框隐藏
        /// </summary>
        /// <param name="e"></param>
        public void AtModalHide(ModalChannel.AtModalHide e)
        {

        }

        /// <summary>
        /// 模态框分离
        /// </summary>
        /// <param name="e"></param>
        public void AtModalDetach(ModalChannel.AtModalDetach e)
        {

        }

        /// <summary>
        /// 模态框进入
        /// </summary>
        /// <param name="e"></param>
        public void AtModalEnter(ModalChannel.AtModalEnter e)
        {

        }

        /// <summary>
        /// 模态框退出
        /// </summary>
        /// <param name="e"></param>
        public void AtModalExit(ModalChannel.AtModalExit e)
        {

        }

        /// <summary>
        /// 模态框进入动画完成
        /// </summary>
        /// <param name="e"></param>
        public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
        {

        }

        /// <summary>
        /// 模态框退出动画完成
        /// </summary>
        /// <param name="e"></param>
        public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
        {

        }

        /// <summary>
        /// 延迟重置
        /// </summary>
        /// <returns></returns>
        IEnumerator ResetWithDelay()
        {
            // Two one-frame waits let the show finish before the stack is reset.
            yield return true;
            yield return true;
            EventBus.Instance.Publish<NavigationChannel.ResetStack>(new NavigationChannel.ResetStack());
        }
    }
}
