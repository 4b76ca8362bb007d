/*
 * Presentation hint that names the view model to close and, optionally, the view model to return
 * to. It can also carry an underscore-joined tab path (TabsObject). Every constructor funnels into
 * the first one, which passes a null bundle to the base.
 */
using System;
using MvvmCross.ViewModels;

namespace PogodaTorun.Core
{
    public class BackToViewModelHint : MvxPresentationHint
    {
        public Type ToViewModel { get; private set; }
        public Type ViewModelToClose { get; private set; }
        public bool LikeModal { get; private set; }
        public TabsObject TabsObject { get; set; }

        /// <summary>
        /// likeModal is kept in LikeModal.
        /// </summary>
        public BackToViewModelHint( Type viewmodelToClose, bool likeModal = false ) : base( (MvxBundle)null )
        {
            ViewModelToClose = viewmodelToClose;
            LikeModal = likeModal;
        }

        public BackToViewModelHint( Type viewmodelToClose, Type toViewModel, bool likeModal = false ) : this( viewmodelToClose, likeModal )
        {
            ToViewModel = toViewModel;
        }

        /// <summary>
        /// The tab-path constructors always set LikeModal to false; to combine tabs with
        /// modal-style closing, set TabsObject after using another constructor.
        /// </summary>
        public BackToViewModelHint( Type viewmodelToClose, params int[] tabsIndex ) : this( viewmodelToClose, false )
        {
            // For example, tabsIndex {1, 3} gives TabId "1_3"; no indices gives an empty TabId.
            TabsObject = new TabsObject( tabsIndex );
        }

        public BackToViewModelHint( Type viewmodelToClose, Type toViewModel, params int[] tabsIndex ) : this( viewmodelToClose, toViewModel, false )
        {
            TabsObject = new TabsObject( tabsIndex );
        }
    }
}
