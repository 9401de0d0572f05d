/*
 * Builds per-chromosome cytoband view models from the cytoband records of the tab's file reader
 * and exposes them by chromosome key. Reload runs on construction and can be called again to
 * rebuild from the current chromosomes and reader.
 */
using System.Collections.Generic;
using AGATHA_ResultViews.Table.WholeGenomeView;
using AGATHA_ResultViews.WholeGenomeView.Lib;
using AGATHA_ResultViews.WholeGenomeView.Lib.BaseClasses;
using AGATHA_ResultViews.WholeGenomeView.Lib.Data;

namespace AGATHA_ResultViews.WholeGenomeView.Cytoband;

public class WGVCytobandTrackVM
{
    public IReadOnlyDictionary<int, ChrCytobandVM> CytobrandsByChr { get; private set; }

    private readonly IWholeGenomeViewTabVM _tabVM;

    public WGVCytobandTrackVM(IWholeGenomeViewTabVM tabVM)
    {
        this._tabVM = tabVM;
        this.Reload();
    }

    public void Reload()
    {
        // Without chromosomes Reload leaves CytobrandsByChr as it was, which is null if this
        // happens on construction.
        var chromosomes = _tabVM.Chromosomes;
        if (chromosomes == null)
        {
            return;
        }

        // Gets cytoband data.
        var cytobrandsByChr = new Dictionary<int, ChrCytobandVM>(chromosomes.AllChromosomes.Length);
        // Without a reader the result is an empty dictionary, so no bands are drawn.
        var geneData = _tabVM.NAGAFileReader == null ? new List<NAGACytoband>(0) : _tabVM.NAGAFileReader.GetCytobands();
        foreach (var data in geneData)
        {
            var chr = chromosomes.GetChromosomeByChrName(data.ChrName);
            if (chr == null)
            {
                // Unknown data.
                continue;
            }
            // Stain names are parsed ignoring case; unrecognized ones become unknown, which the
            // control draws with its white fallback brush.
            if (!System.Enum.TryParse<GieStain>(data.GieStain, true, out var stain))
            {
                stain = GieStain.unknown;
            }

            // Keeps both the raw chromosome position and the position translated into the
            // whole-genome coordinate space used for drawing.
            var cytoband = new CytobandVM(data.CytobandId, stain, new GenomicLocation(data.Start, data.Stop), chromosomes.TranslatePosition(data.Start, data.Stop, chr.ChrKey));

            if (!cytobrandsByChr.TryGetValue(chr.ChrKey, out var chrCytoband))
            {
                chrCytoband = new ChrCytobandVM(chr.ChrKey);
                cytobrandsByChr[chr.ChrKey] = chrCytoband;
            }
            chrCytoband.Cytobands.Add(cytoband);
        }

        foreach (var data in cytobrandsByChr.Values)
        {
            // Initialize runs only after every band of a chromosome has been added.
            data.Initialize();
        }
        // The new dictionary replaces the old one only once complete, so readers never see a
        // partly built map.
        this.CytobrandsByChr = cytobrandsByChr;
    }
    
}
