/*
 * Counts one work order's tickets and locations once, at construction, and turns those fixed
 * counts into bindable row values: card color, upload glyph and its color, a ticket progress bar
 * and a three-part location bar. Later changes to the model show only in a new instance. The card
 * color also reads the current theme.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using TelviRia.Models.Bradezo;
using TelviRia.XamlConverters;

namespace TelviRia.ViewModels;

/// List-row view model for a <see cref="WorkOrder"/>.
public class WorkOrderListItemViewModel : ObservableObject
{
    readonly WorkOrder _model;

    // Snapshot aggregates, computed once at construction.
    readonly int _wotCompleted;
    readonly int _wotIncomplete;
    readonly int _wotUploaded;
    readonly int _wotTotal;
    readonly int _wotlComplete;
    readonly int _wotlIncomplete;
    readonly int _wotlUploaded;
    readonly int _wotlTotal;
    readonly int _wotlNotStarted;

    public WorkOrderListItemViewModel(WorkOrder model)
    {
        _model = model;

        // Status matching is exact and case-sensitive, so a ticket with any other status counts as
        // neither completed nor incomplete.
        _wotCompleted = model.WorkOrderTickets.Count(t => t.JobStatus == "Completed");
        _wotIncomplete = model.WorkOrderTickets.Count(t => t.JobStatus == "Incomplete");
        _wotUploaded = model.WorkOrderTickets.Count(t => t.IsUploaded);
        _wotTotal = model.WorkOrderTickets.Count;

        _wotlComplete = model.Locations.Count(l => l.WorkingStatus == "Completed");
        _wotlIncomplete = model.Locations.Count(l => l.WorkingStatus == "Incomplete");
        _wotlUploaded = model.Locations.Count(l => l.IsUploaded);
        _wotlTotal = model.Locations.Count;
        // Any other status, null included, counts as not started, so the three location counts
        // always sum to the total.
        _wotlNotStarted = model.Locations.Count(l => l.WorkingStatus != "Completed" && l.WorkingStatus != "Incomplete");
    }

    enum UploadStatus
    {
        NotUploaded,
        Uploaded
    };

    UploadStatus CurrentUploadStatus
    {
        get
        {
            // if every ticket and location has been uploaded...
            if (!StatusVisible || _wotUploaded != _wotTotal || _wotlUploaded != _wotlTotal)
            {
                // With no tickets and no locations, StatusVisible is true and both uploaded counts
                // equal their zero totals, so the row shows as uploaded.
                return UploadStatus.NotUploaded;
            }
            return UploadStatus.Uploaded;
        }
    }

    public int PK => _model.WorkOrderPk;
    public string CustomerName => _model.WorkOrderSnapShots.FirstOrDefault()?.CustomerName?.Trim() ?? "Missing Customer Name";
    /// <summary>
    /// Example: 2 completed, 0 incomplete and 1 uploaded gives 2 &gt; 1, so the status shows even
    /// before any location is worked.
    /// </summary>
    public bool StatusVisible =>
        _wotCompleted + _wotIncomplete > _wotUploaded ||
        _wotlComplete > 0 ||
        _wotlIncomplete > 0 ||
        (_wotUploaded == _wotTotal && _wotlUploaded == _wotlTotal);

    // Card background, composed from WO ticket status.
    // Theme-aware: light uses pastel tints; dark uses deep, low-luminance tints
    // that read against a dark page background without glaring.
    public Color CardBackgroundColor
    {
        get
        {
            // The theme is read on every get and no change is raised here, so a theme switch shows
            // only when the binding re-reads the property.
            bool isDark = Application.Current?.RequestedTheme == Microsoft.Maui.ApplicationModel.AppTheme.Dark;

            // This is checked first, so an all-completed order is green. The positive-total guard
            // keeps an order with no tickets from being green.
            if (_wotTotal > 0 && _wotCompleted == _wotTotal)
                return isDark ? Color.FromArgb("#1A2E1A") : Color.FromArgb("#E8F5E9"); // dark green / pastel green

            if (_wotIncomplete > 0)
                return isDark ? Color.FromArgb("#2E1800") : Color.FromArgb("#FFF3E0"); // dark amber / pastel orange

            return isDark ? Color.FromArgb("#1C1C1E") : Colors.White; // page background / white
        }
    }

    public string StatusGlyph
    {
        get
        {
            return CurrentUploadStatus switch
            {
                UploadStatus.Uploaded => "Ã§",
                _ => "î",
            };
        }
    }

    public Color StatusGlyphColor
    {
        get
        {
            return CurrentUploadStatus switch
            {
                UploadStatus.Uploaded => Color.FromArgb("#00A651"),  // green — uploaded
                _ => Color.FromArgb("#E07810"),                      // orange — not yet uploaded
            };
        }
    }

    public double WotProgressValue => _wotUploaded;
    /// <summary>
    /// With no tickets the maximum is 1 rather than 0, so the bar shows 0 of 1.
    /// </summary>
    public double WotProgressMax => Math.Max(_wotTotal, 1);
    public Brush WotProgressFill => ProgressBrush(_wotUploaded, _wotTotal);
    public string WotSummary => $"{_wotUploaded}/{_wotTotal}";
    /// <summary>
    /// Example with 4 tickets: 3 completed and 1 uploaded gives Warning, 4 uploaded gives Success,
    /// and 2 completed with 2 uploaded gives no style.
    /// </summary>
    public LabelStyleKey? WotCountsStyleResourceKey => _wotCompleted > _wotUploaded
        ? LabelStyleKey.Warning
        : _wotUploaded == _wotTotal
            ? LabelStyleKey.Success
            : null;

    /// <summary>
    /// Star widths split the row in proportion to the counts: 2 complete, 1 incomplete and 1 not
    /// started give a half, a quarter and a quarter. With no locations, only the not-started
    /// segment gets width, and it fills the row.
    /// </summary>
    public GridLength WotlCompleteWidth => new GridLength(_wotlTotal == 0 ? 0 : _wotlComplete, GridUnitType.Star);
    public GridLength WotlIncompleteWidth => new GridLength(_wotlTotal == 0 ? 0 : _wotlIncomplete, GridUnitType.Star);
    public GridLength WotlNotStartedWidth => new GridLength(_wotlTotal == 0 ? 1 : Math.Max(_wotlNotStarted, 0), GridUnitType.Star);

    public int WotlCompleteCount => _wotlComplete;
    public int WotlIncompleteCount => _wotlIncomplete;
    public int WotlNotStartedCount => _wotlNotStarted;
    public bool WotlCompleteVisible => _wotlComplete > 0;
    public bool WotlIncompleteVisible => _wotlIncomplete > 0;
    public bool WotlNotStartedVisible => _wotlNotStarted > 0;
    public string WotlStatusSummary => $"{_wotlComplete + _wotlIncomplete}/{_wotlTotal}";

    static Brush ProgressBrush(int uploaded, int total) => total > 0 && uploaded == total
        ? new SolidColorBrush(Color.FromArgb("#00A651")) // green — done
        : new SolidColorBrush(Color.FromArgb("#E07810")); // orange — in progress
}
