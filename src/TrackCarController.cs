/*
 * Track-game car that follows a queue of arrow blocks held by the game manager, using up one block
 * each time it starts or reaches a tile. gameManager.currentInputIndex is the shared cursor.
 * StartMoving reads the first block, which must be a filled block with zero direction, and each
 * ChangeDirection call takes the next block to set velocity and rotation. Running out of blocks,
 * an empty block, a keyless start or a crash each cost a life.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class TrackCarController : BaseCarController
{
    public AudioClip[] driftSounds;             //assigned
    public AudioSource motorLoopSource;         //assigned

    public override void Spawn()
    {
        base.Spawn();
        if(gameManager._competitionMode)
        {
            transform.position = new Vector2(transform.position.x - 0.5f, transform.position.y+0.5f);
        }
    }

    public override void StartMoving()
    {
        GameObject currentBlock = gameManager._arrowContainers[gameManager.currentInputIndex];
        gameManager.currentInputIndex++;
        iTween.PunchScale(currentBlock,new Vector3(0.8f,0.8f,0),3f);

        if(currentBlock.GetComponent<ArrowContainer>().arrowDirection.x == 0 && currentBlock.GetComponent<ArrowContainer>().arrowDirection.y == 0 && !currentBlock.GetComponent<ArrowContainer>()._isEmpty)
        {
            base.StartMoving();
            // Grays the used block's first child image to mark it as consumed; ChangeDirection
            // does the same.
            currentBlock.transform.GetChild(0).GetComponent<Image>().color = new Color(0.6f,0.6f,0.6f);
            motorLoopSource.Play();
        }
        else // keyless start
        {
            FailStart();
        }
    }

    public override void ChangeDirection(TrackGameTile collidedTile)
    {
        // Checked before indexing, so running past the last block stops the car after 0.3 s and
        // costs a life instead of reading outside the list.
        if(gameManager.currentInputIndex >= gameManager._arrowContainers.Count)
        {
            StartCoroutine("StopMoving", 0.3f);
            gameManager.LoseLife();
            return;
        }
        
        if(gameManager._arrowContainers.Count > 0)
        {
            GameObject currentBlock = gameManager._arrowContainers[gameManager.currentInputIndex];
            gameManager.currentInputIndex++;
            // Once the used block sits at x >= 0, the block list is scrolled 0.1 s later.
            if(currentBlock.transform.position.x >= 0)
            {
                gameManager.Invoke("ScrollArrowContainersDown", 0.1f);
            }
            iTween.PunchScale(currentBlock,new Vector3(0.8f,0.8f,0),3f);

            if(currentBlock.GetComponent<ArrowContainer>()._isEmpty)
            {
                StartCoroutine("StopMoving", 0.1f);
                gameManager.LoseLife();
                GoogleAnalyticsSingleton.Instance.LogEvent("Player Action","Empty Input");
                return;
            }

            currentBlock.transform.GetChild(0).GetComponent<Image>().color = new Color(0.6f,0.6f,0.6f);

            // In competition mode, a turn that ShouldWaitToTurn holds back is stored in
            // queuedInput with isWaitingToTurn set, and velocity and rotation stay unchanged for
            // now.
            if(gameManager._competitionMode && ShouldWaitToTurn(currentBlock.GetComponent<ArrowContainer>().arrowDirection))
            {
                isWaitingToTurn = true;
                queuedInput = currentBlock.GetComponent<ArrowContainer>();
                return;
            }

            _physicBody.velocity = currentBlock.GetComponent<ArrowContainer>().arrowDirection * VELOCITY_FACTOR * currentBoostFactor;

            // Looks one tile ahead in the arrow's direction; grid y grows downward, so the arrow's
            // y is negated: an up arrow (0,1) from tile (3,5) checks (3,4).
            Vector2 checkTilePosition = new Vector2(currentBlock.GetComponent<ArrowContainer>().arrowDirection.x + collidedTile.gridInfos.position.x, currentBlock.GetComponent<ArrowContainer>().arrowDirection.y * -1 + collidedTile.gridInfos.position.y);
            GameObject currentTile = gameManager._currentLevel._allTiles[(int)checkTilePosition.x, (int)checkTilePosition.y];

            if(currentTile.GetComponent<TrackGameWall>() != null || (currentTile.GetComponent<TrackGameTile>() != null && currentTile.GetComponent<TrackGameTile>().gridInfos.type == TileType.Obstacle))
            {
                // A wall or obstacle ahead causes a drift: a random drift sound, and a rotation
                // that overshoots the arrow angle by 45 degrees over 1 s.
                int randomDriftSoundIndex = Random.Range(0, driftSounds.Length);
                AudioClip driftSound = driftSounds[randomDriftSoundIndex];

                SoundManager.Instance.PlaySound(driftSound);
                Debug.Log("Folle Drift" + randomDriftSoundIndex);
                iTween.RotateTo(gameObject, iTween.Hash("z", currentBlock.GetComponent<ArrowContainer>().arrowRotation+45, "time", 1.0f, "easetype", iTween.EaseType.easeOutSine));
            }
            else
            {
                // Turn time shrinks with boost and never exceeds 1.5 s: a boost of 3 gives 0.5 s,
                // and a boost below 1 is treated as 1.
                float rotateTime = 1.5f / Mathf.Max(1.0f, currentBoostFactor);
                iTween.RotateTo(gameObject, iTween.Hash("z", currentBlock.GetComponent<ArrowContainer>().arrowRotation, "time", rotateTime));
                gameManager.PositiveCrowdReaction();
            }
        }
    }

    public override void Crash()
    {
        base.Crash();
        gameManager.LoseLife();
        motorLoopSource.Stop();
        GoogleAnalyticsSingleton.Instance.LogEvent("Player Action","Crash");
    }
        
    public override IEnumerator StopMoving(float time)
    {
        // Turns on the brake trails at once; only after the delay does it stop the motor loop,
        // zero the velocity and play the brake sound.
        foreach(TrailRenderer trail in brakeTrails)
        {
            trail.enabled = true;
        }
        yield return Yielders.Get(time);
        motorLoopSource.Stop();
        _physicBody.velocity = new Vector2(0f, 0f);
        SoundManager.Instance.PlaySound(breakSound);
        
    }

    public void FailStart()
    {
        // Costs a life without calling base.StartMoving, after playing the no-key animation.
        GetComponent<Animator>().Play("CarStartNoKey");
        gameManager.LoseLife();
        motorLoopSource.Stop();
    }
    
}
