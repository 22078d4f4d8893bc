/*
 * These tests run the grid generator and the water switcher in a built scene. The grid test checks
 * that the areas tile every free cell of an 8 × 5 grid exactly once and none of the obstacle
 * cells. The other grid tests check the neighbour links in the scene's report and the cap that the
 * prefab's next array sets on them.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The grid and the water, through the example's scene.</summary>
public class WorldTests
{
    static IA_area[] Areas(sc_gridgen grid)
    {
        // final_area holds untyped objects, so each entry is cast to Transform before its IA_area
        // is read.
        return Enumerable.Range(0, grid.final_area.length).Select(i => (grid.final_area[i] as Transform).GetComponent<IA_area>()).ToArray();
    }

    // With framemax 0 a probe's contact comes in the same frame as its timeout.
    [Theory, InlineData(3), InlineData(0)]
    public void The_probes_mark_the_cells_under_obstacles_and_the_free_cells_merge_into_areas(int framemax)
    {
        Scene scene = Scene.Build();
        scene.grid.fab.GetComponent<sc_griddetect>().framemax = framemax;
        // The grid is not ready after 15 frames (gerou is still false), and the 16th frame
        // finishes it.
        scene.Run(15);
        Assert.False(scene.grid.gerou);
        scene.Run(1);
        // The grid is 8 x 5 cells; the obstacles stand on (2,1), (2,2) and (5,3).
        int[,] cover = new int[8, 5];
        // A cell count of exactly 1 means no two areas overlap and no free cell is left out.
        foreach (IA_area area in Areas(scene.grid))
            for (int x = area.px; x <= area.px + area.stx; x++)
                for (int z = area.pz; z <= area.pz + area.stz; z++)
                    cover[x, z]++;
        for (int x = 0; x < 8; x++)
            for (int z = 0; z < 5; z++)
                Assert.Equal((x == 2 && (z == 1 || z == 2)) || (x == 5 && z == 3) ? 0 : 1, cover[x, z]);
        Transform first = Areas(scene.grid)[0].transform;
        CarTests.Near(new Vector3(-29, 1, 43), first.position);
        CarTests.Near(new Vector3(4, 1, 8), first.localScale);
    }

    [Fact]
    public void Neighbouring_areas_are_linked_with_direction_start_and_size()
    {
        Scene scene = Scene.Build();
        scene.Run(16);
        string report = scene.Report();
        // Each link gives the side the neighbour lies on, the neighbour's name and the from and
        // size values. Final_area0-0, for example, reaches two areas along +x.
        Assert.Contains("area Final_area0-0: px 0 pz 0 stx 1 stz 3, links: +z Final_area0-4 from 0 size 4; +x Final_area2-0 from 0 size 2; +x Final_area2-3 from 6 size 2;", report);
        Assert.Contains("area Final_area2-3: px 2 pz 3 stx 2 stz 1, links: -x Final_area0-0 from 0 size 2; -x Final_area0-4 from 2 size 2; -z Final_area3-1 from 2 size 4; +x Final_area5-4 from 2 size 2;", report);
    }

    [Fact]
    public void An_area_keeps_only_as_many_links_as_next_holds()
    {
        Scene scene = Scene.Build();
        IA_area prefab = scene.grid.areafab.GetComponent<IA_area>();
        // The prefab's next array has length 2, so every area it creates keeps at most two links;
        // the area at (3,1) fills both.
        prefab.next = new Transform[2];
        scene.Run(16);
        Assert.All(Areas(scene.grid), area => Assert.True(area.nexts <= 2));
        Assert.Equal(2, Areas(scene.grid).Single(a => a.px == 3 && a.pz == 1).nexts);
    }

    [Fact]
    public void Each_key_press_shows_the_next_water_wrapping_to_the_first()
    {
        Scene scene = Scene.Build();
        GameObject[] waters = scene.water.waters;
        // Holding c over one Run counts as a single press, so the second water shows. Two more
        // presses go to the third water and then wrap back to the first.
        scene.Run(3, "c");
        Assert.Equal(new[] { false, true, false }, waters.Select(w => w.activeSelf));
        scene.Run(1, "c");
        scene.Run(1, "c");
        Assert.Equal(new[] { true, false, false }, waters.Select(w => w.activeSelf));
    }

    [Fact]
    public void The_water_sets_its_texture_offset_alpha_and_scale()
    {
        Scene scene = Scene.Build();
        // After 50 frames, both offset axes read 0.105, with an alpha of 0.5 and a texture scale
        // of 3 on both axes.
        scene.Run(50);
        Material material = scene.water.waters[0].GetComponent<Renderer>().material;
        Assert.Equal(0.105f, material.mainTextureOffset.x, 4);
        Assert.Equal(0.105f, material.mainTextureOffset.y, 4);
        Assert.Equal(0.5f, material.color.a);
        Assert.Equal(3, material.mainTextureScale.x);
        Assert.Equal(3, material.mainTextureScale.y);
    }
}
