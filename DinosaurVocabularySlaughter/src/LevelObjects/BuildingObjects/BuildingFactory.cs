/*
 * Splits a floor budget into buildings for a level. The tutorial and endless mode use one building
 * of 20 or 25 floors, while other modes scale the budget with the player's level and pick a random
 * building count. Each building first gets three quarters of an equal share, and the leftover
 * floors are handed out in random chunks. Endless mode places a single building after the last
 * existing one, with a height tied to how far the view has scrolled; otherwise buildings are
 * spaced 300 apart.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using DinosaurVocabularySlaughter.Data;
using GameGlobals;

namespace DinosaurVocabularySlaughter.LevelObjects.BuildingObjects
{
    public class BuildingFactory
    {
        public static List<Building> GenerateBuildings(Level level)
        {
            List<Building> buildings = new List<Building>();
            int totalFloors;
            int buildingCount;
            if (level.CurrentState == Level.State.Tutorial)
            {
                totalFloors = 20;
                buildingCount = 1;
            }
            else if (level.CurrentGameMode == Level.GameMode.Endless)
            {
                totalFloors = 25;
                buildingCount = 1;
            }
            else
            {
                totalFloors = GameData.CurrentPlayer.CurrentLevel*15;
                // Count is totalFloors/20 plus a random 0 to totalFloors/20 - 1, clamped to 1..12;
                // at level 4, 60 floors give 3 to 5 buildings. Below 20 floors Random.Next(0) adds
                // nothing.
                buildingCount = (int)MathHelper.Min(12f, (int)MathHelper.Max(1f, (totalFloors / 20f) + (GameGlobals.Globals.Instance.Random.Next((int) (totalFloors/20f)))));
            }
			// Integer division happens before the 0.75 scale: 60 floors over 3 buildings gives
			// (int)(20 * 0.75) = 15 each, leaving 15 to spread.
			int floors = (int)(totalFloors / buildingCount * 0.75f);
			List<int> floorCounts = new List<int>();
            for (int i = 0; i < buildingCount; i++)
            {
                floorCounts.Add(floors);
            }
            floors = totalFloors - (floors * buildingCount);
            while (floors > 0)
            {
                // Each pass adds 1 to 3 floors to a random building, never more than remain, so
                // the floors end up summing to totalFloors.
                int extraFloors = (int)MathHelper.Min((float)floors, (float)(GameGlobals.Globals.Instance.Random.Next(3) + 1));
                int index = GameGlobals.Globals.Instance.Random.Next(floorCounts.Count);
                floorCounts[index] += extraFloors;
                floors -= extraFloors;
            }
            int townNumber;
            if ((level.CurrentState != Level.State.Tutorial) && (level.CurrentGameMode == Level.GameMode.Endless))
            {
				townNumber = GameGlobals.Globals.Instance.Random.Next(4);
                // Placed 250 past the last building, or at the dinosaur distance when there are
                // none, plus 125; its floors are ScreenOffset.X / 100 clamped to 10..50.
                buildings.Add(new Building(level, townNumber, (level.Buildings.Count > 0 ? (level.Buildings[level.Buildings.Count - 1].PositionX + 250f) : level.Dinosaur.DistanceDinosaurToBuilding) + 125f, (int)MathHelper.Max(10f, MathHelper.Min(50f, (level.ScreenOffset.X / 100f)))));
            }
            else
            {
                for (int i = 0; i < floorCounts.Count; i++)
                {
					townNumber = GameData.CurrentPlayer.CurrentLevel / 5;
					// CurrentLevel / 5 clamped to 2..4 bounds the random town, so levels below 15
					// draw 0 or 1 and level 20 onward draws 0 to 3.
					townNumber = GameGlobals.Globals.Instance.Random.Next((int)MathHelper.Min(4, MathHelper.Max(2, townNumber)));
                    buildings.Add(new Building(level, townNumber, ((level.CurrentState == Level.State.Tutorial) ? 500f : level.Dinosaur.DistanceDinosaurToBuilding) + 150f + (i * 300), floorCounts[i]));
                }
            }
            return buildings;
        }
    }

}
