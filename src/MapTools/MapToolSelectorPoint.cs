/*
 * A point-selection tool that, on each left click, merges the currently snapped elements into the
 * selection according to SelectionOption. It then redraws the selection layer with the features of
 * every selected element and hands the picked ids to ToolsManager.FeaturePickedCallback. If the
 * callback returns true, the tool disables itself. The mouse handlers are attached on activation
 * and detached on disable.
 */
using System.Collections.Generic;
using System.Linq;
using ThinkGeo.MapSuite.Core;
using ThinkGeo.MapSuite.DesktopEdition;

namespace LANNOLOR.Chart.Map.ResultMapViewThinkgeo.MapTools
{
    /// <summary>
    /// Picks result elements of the target overlay for the host: a click selects the snapped elements.
    /// </summary>
    internal class MapToolSelectorPoint : MapToolSelectionRelatedBase
    {
        /// <summary>
        /// Features per selected key; entries stay here after a key leaves Selected, and only keys
        /// still in Selected are drawn.
        /// </summary>
        private readonly Dictionary<string, IList<Feature>> _selectedFeatures = new Dictionary<string, IList<Feature>>();

        public override MapToolType ToolType
        {
            get { return MapToolType.SelectorPoint; }
        }

        protected override bool OnActivated()
        {
            if (!base.OnActivated())
                return false;

            // Unsubscribing first keeps a repeated activation from attaching the handlers twice.
            MapHook.MouseMove -= MapHook_MouseMove;
            MapHook.MouseMove += MapHook_MouseMove;
            MapHook.MapClick -= MapHook_MapClick;
            MapHook.MapClick += MapHook_MapClick;
            return true;
        }

        protected override void OnDisabled()
        {
            MapHook.MouseMove -= MapHook_MouseMove;
            MapHook.MapClick -= MapHook_MapClick;
            base.OnDisabled();
        }

        private void MapHook_MapClick(object sender, MapClickWinformsMapEventArgs e)
        {
            if (e.MouseButton != MapMouseButton.Left)
                return;

            // Each snapped entry is keyed by the id of its first feature. Every entry needs at
            // least one feature, and two entries with the same first id make ToDictionary throw.
            var snapped = Snapped.ToDictionary(s => s.Value[0].Id);
            if (SelectionOption == SelectionOptionEnum.NewSelection)
                Selected.Clear();

            // Remove drops the selected keys that were snapped, and SelectSelection keeps only
            // those. For Selected {A, B} and snapped {B, C}: Remove gives {A}, SelectSelection
            // gives {B}, New gives {B, C} and Append gives {A, B, C}.
            foreach (var key in Selected.Keys.ToList())
            {
                if (SelectionOption == SelectionOptionEnum.RemoveSelection ? snapped.ContainsKey(key)
                        : SelectionOption == SelectionOptionEnum.SelectSelection && !snapped.ContainsKey(key))
                    Selected.Remove(key);
            }

            if (SelectionOption == SelectionOptionEnum.NewSelection || SelectionOption == SelectionOptionEnum.AppendSelection)
            {
                foreach (var item in snapped.Where(s => !Selected.ContainsKey(s.Key)))
                {
                    Selected.Add(item.Key, item.Value.Key);
                    _selectedFeatures[item.Key] = item.Value.Value;
                }
            }

            // The layer is rebuilt from scratch so it matches Selected exactly after every click.
            SelectionLayer.InternalFeatures.Clear();
            foreach (var feature in Selected.Keys.SelectMany(k => _selectedFeatures[k]))
                SelectionLayer.InternalFeatures.Add(feature);
            MapHook.Refresh(SelectionOverlay);

            if (ToolsManager.FeaturePickedCallback != null && ToolsManager.FeaturePickedCallback(GetPickedIds()))
                OnDisabled();
        }
    }
}
