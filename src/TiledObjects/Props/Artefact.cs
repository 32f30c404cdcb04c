/*
 * Holds an artefact in the level as one chosen piece, and on collection merges that piece into a
 * full copy of the artefact. SetDataItem must run before ChooseRandomPiece, which picks a piece
 * the player has not gathered and removes the other parts. Use runs the collection once. It
 * removes the collider, keeps an inactive clone in Collected, and loads a fresh copy whose
 * ungathered parts lose their meshes. It then tweens this piece into its slot in that copy, and
 * the copy plays its effect and destroys itself. The static helpers prune a mesh root's "Parts"
 * children by index.
 */
using UnityEngine;
using System.Collections;

namespace TiledObjects.Props
{
    using Data;
    using Common;
    using Universal.Patterns;
    using Universal.Common;

    /// <summary>
    /// Level Artefact instance
    /// </summary>
    public class Artefact : TiledObject
    {
        /// <summary>
        /// Inactive clone of the most recently used artefact, made in DelayedCollisionResponse and
        /// shared by all instances.
        /// </summary>
        public static Artefact Collected = null;

        //------------------------------

        private Item _artefactDataItem;
        public Item ArtefactDataItem { get { return _artefactDataItem; } }

        //------------------------------

        private Item _artefactPieceDataItem;
        public Item PieceDataItem { get { return _artefactPieceDataItem; } }

        //-------------------------------

        private bool _dataItemsReady;

        /// <summary>
        /// Set once by Use, so a second call does not start the collision response again.
        /// </summary>
        private bool _usedUp;

        public bool UsedUp { get { return _usedUp; } }

        //-------------------------------

        private Transform _effectRoot;

        /// <summary>
        /// Indexes of pieces the player already holds. It is set in ChooseRandomPiece and stays
        /// null until then, and it is read by BuildWholeArtefact on the merged copy.
        /// </summary>
        private int[] _gatheredPieces = null;

        //--------------------------------

        public Transform Parts;

        /// <summary>
        /// Seconds the piece takes to tween into its slot. The effect starts 0.1 s after the tween
        /// ends.
        /// </summary>
        public float MergeSpeed = 1.5f;

        //------------------------------

        private int _pieceIndex;

        /// <summary>
        /// Index among the "Parts" children counted before pruning. It picks the matching slot in a
        /// fresh full copy.
        /// </summary>
        public int PieceIndex { get { return _pieceIndex; } }


        /// <summary>
        /// Found in ResolveRefs during Awake and may be null. PlayEffectDelayed checks only the
        /// spin and scale behaviours for null.
        /// </summary>
        private HoverBehaviour _hoverBehaviour;
        private SpinBehaviour _spinBehaviour;
        private ScaleBehaviour _scaleBehaviour;

        //-------------------------------

        public void SetDataItem( Item artefactItem )
        {
            _artefactDataItem = artefactItem;

            _artefactPieceDataItem = ItemsCollectionUtils.GetArtefactPieceForArtefact( artefactItem );

            _dataItemsReady = true;
        }

        //--------------------------------

        public void ChooseRandomPiece( int[] previouslyGathered )
        {
            // Logs the error and goes on.
            if ( !_dataItemsReady )
            {
                UnityEngine.Debug.LogError( "Missing data items, logic would be broken....." );
            }

            _gatheredPieces = previouslyGathered;

            Parts = transform.SeekChild( "Parts" );

            // Candidates are all child indexes minus those gathered. For example, 4 children with
            // {1, 3} gathered leave {0, 2}, and Random.Range(0, 2) picks one of them. If every
            // piece is gathered, the list is empty and indexing it throws.
            var indexes = new System.Collections.Generic.List<int>();

            for ( int i = 0; i < Parts.childCount; i++ )
            {
                indexes.Add( i );
            }

            // List.Remove ignores values it cannot find, so out-of-range or repeated indexes have
            // no effect.
            foreach ( int idx in previouslyGathered )
            {
                indexes.Remove( idx );
            }

            int rndIdx = Random.Range( 0, indexes.Count );

            _pieceIndex = indexes[rndIdx];

            var piece = Parts.GetChild( _pieceIndex );

            //Remove the rest of parts but the chosen one
            piece.transform.parent = null;

            // The chosen piece was detached first so that destroying the children spares it. It is
            // then put back as the only part.
            NGUITools.DestroyChildren( Parts.transform );

            piece.transform.parent = Parts;
        }

        //--------------------------------

        public static void RemovePartsBut( Transform meshRoot, int[] previouslyGathered )
        {
            // A null or empty list leaves every part in place. Otherwise each child whose index is
            // not listed is destroyed; for example, 4 parts with {0, 2} lose parts 1 and 3.
            if ( previouslyGathered == null || previouslyGathered.Length == 0 )
            {
                return;
            }

            var parts = meshRoot.SeekChild( "Parts" );

            // Parts are collected first and detached afterwards, so the indexes stay fixed during
            // the loop.
            var killlist = new System.Collections.Generic.List<Transform>();
            for ( int i = 0; i < parts.childCount; i++ )
            {
                if ( System.Array.IndexOf( previouslyGathered, i ) == -1 )
                {
                    killlist.Add( parts.GetChild( i ) );
                }
            }

            foreach ( var item in killlist )
            {
                item.parent = null;
                Object.Destroy( item.gameObject );
            }

            killlist.Clear();
            killlist = null;
        }

        //-------------------------------

        public static void RemoveAllBut( Transform meshRoot, int partToKeep )
        {
            // Keeps only the child at partToKeep. An index outside the range destroys every part.
            var parts = meshRoot.SeekChild( "Parts" );

            var killlist = new System.Collections.Generic.List<Transform>();
            for ( int i = 0; i < parts.childCount; i++ )
            {
                if ( i != partToKeep )
                {
                    killlist.Add( parts.GetChild( i ) );
                }
            }

            foreach ( var item in killlist )
            {
                item.parent = null;
                Object.Destroy( item.gameObject );
            }

            killlist.Clear();
            killlist = null;
        }

        //--------------------------------

        public void BuildWholeArtefact( int[] previouslyGathered )
        {
            // Ungathered parts lose only their renderer and filter and stay as empty children, so
            // GetChild(_pieceIndex) still finds the right slot. The list must not be null, because
            // Array.IndexOf throws on null.
            for ( int i = 0; i < Parts.childCount; i++ )
            {
                if ( System.Array.IndexOf( previouslyGathered, i ) < 0 )
                {
                    var part = Parts.GetChild( i );

                    Object.Destroy( part.GetComponent<MeshRenderer>() );
                    Object.Destroy( part.GetComponent<MeshFilter>() );
                }
            }
        }

        //--------------------------------

        private void ResolveRefs()
        {
            _effectRoot = transform.SeekChild( "effectRoot" );

            // GetComponentInChildren also checks this object itself.
            _hoverBehaviour = transform.GetComponentInChildren<HoverBehaviour>();
            _spinBehaviour = transform.GetComponentInChildren<SpinBehaviour>();
            _scaleBehaviour = transform.GetComponentInChildren<ScaleBehaviour>();

            Parts = transform.SeekChild( "Parts" );
        }

        //--------------------------------

        protected override void OnAwake()
        {
            _usedUp = false;
            ResolveRefs();
        }

        //---------------------------------

        public void PlayEffect( float afterSeconds )
        {
            StartCoroutine( PlayEffectDelayed( afterSeconds ) );
        }

        //---------------------------------

        private IEnumerator PlayEffectDelayed( float afterSeconds )
        {
            yield return new WaitForSeconds( afterSeconds );

            // The hover stops, effectRoot is shown, and spin and scale are turned on. Once the
            // scale's Duration has passed, the whole object is destroyed.
            Object.Destroy( _hoverBehaviour );

            _effectRoot.gameObject.SetActive( true );

            if ( _spinBehaviour != null )
            {
                _spinBehaviour.enabled = true;
            }

            if ( _scaleBehaviour != null )
            {
                _scaleBehaviour.enabled = true;
                StartCoroutine( DelayedDestroy( _scaleBehaviour.Duration ) );
            }
        }

        //------------------------------

        public void Use()
        {
            if ( !_usedUp )
            {
                _usedUp = true;

                StartCoroutine( DelayedCollisionResponse() );
            }
        }

        //----------------------------

        private IEnumerator DelayedCollisionResponse()
        {
            // The collider is gone by the time the frame wait ends, so the clone made next has
            // none.
            Destroy( GetComponent<BoxCollider>() );

            yield return Globals.Instance.NextFrameWaiter;

            //Clone Artefact holder that will remain in the level
            Collected = Object.Instantiate( this );

            Collected.name = name + "_Collected";
            Collected.gameObject.SetActive( false );

            HoverBehaviour hb = transform.GetComponentInChildren<HoverBehaviour>();
            Object.Destroy( hb );

            //Create an artefact holder
            var resArt = Resources.Load<Artefact>( name );
            var goArtefact = Instantiate<Artefact>( resArt );

            goArtefact.BuildWholeArtefact( _gatheredPieces );

            goArtefact.transform.parent = transform.parent;
            goArtefact.transform.Reset();
            // The full copy sits 1 right, 1 up and 1 nearer than this piece.
            goArtefact.transform.localPosition = transform.localPosition + new Vector3( 1f, 1f, -1f );

            goArtefact.Tile = Tile;
            goArtefact.Size = Size;

            // This piece is parented into its slot and tweened to local zero over MergeSpeed. With
            // 1.5, the copy's effect starts at 1.6 s.
            var targetPartPlace = goArtefact.Parts.GetChild( _pieceIndex );

            //Animate placement
            transform.parent = targetPartPlace;
            TweenPosition.Begin( this.gameObject, MergeSpeed, Vector3.zero );

            goArtefact.PlayEffect( MergeSpeed + 0.1f );
        }

        //------------------------------

        private IEnumerator DelayedDestroy( float seconds )
        {
            // Destroys the whole copy. The merged piece goes with it, being its descendant.
            yield return new WaitForSeconds( seconds );

            Destroy( gameObject );
        }

        //-----------------------------
    }
}
