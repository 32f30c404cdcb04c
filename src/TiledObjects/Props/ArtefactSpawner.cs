/*
 * Replaces a placeholder tile with a random artefact piece once the game has an active unit. Start
 * waits a frame at a time for the unit, stores this tile in ChosenPosition and calls
 * BuildRandomArtefact. That method picks an artefact item and loads its prefab by name, sets its
 * data and picks a piece the player has not used. It then copies this tile's position and size,
 * spawns it, destroys this spawner and records the artefact on the current level.
 */
namespace TiledObjects.Props
{
    using UnityEngine;
    using Data;
    using Common;
    using GamePlay;
    using System.Collections;
    using Universal.Patterns;
    using System;

    public class ArtefactSpawner : TiledObject
    {
        public static Vector3 ChosenPosition;

        //--------------------------------

        public void BuildRandomArtefact()
        {
            // Seeds Unity's random generator from the current tick count, cast to int.
            UnityEngine.Random.InitState( (int)DateTime.Now.Ticks );

            int rndArtefact = UnityEngine.Random.Range( 0, ItemsCollection.Artefacts.Length );
            Item artefactItem = ItemsCollection.Artefacts[rndArtefact];

            Artefact resArt = Resources.Load<Artefact>( artefactItem.Name );

            Artefact goArtefact = Instantiate<Artefact>( resArt );

            goArtefact.SetDataItem( artefactItem );

            // The artefact's index in ItemsCollection.Artefacts selects which used pieces are
            // excluded.
            goArtefact.ChooseRandomPiece( PlayerProfile.Current.GetUsedPieces( rndArtefact ) );

            // Dropping the clone suffix lets Artefact later reload the same prefab through
            // Resources.Load using this name.
            goArtefact.name = resArt.name;

            goArtefact.transform.parent = transform.parent;

            goArtefact.Tile = Tile;

            goArtefact.Size = Size;

            goArtefact.Spawn();
            Destroy( this.gameObject );

            //For further reference
            Game.Instance.CurrentLevel.Artefact = goArtefact;
        }

        //--------------------------------

        IEnumerator Start()
        {
            // Yielding null waits one frame on each pass.
            while ( Game.Instance.ActiveUnit == null )
            {
                yield return null;
            }
            ChosenPosition = Tile;
            BuildRandomArtefact();
        }
    }
}
