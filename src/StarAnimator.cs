/*
 * Cycles a SpriteRenderer through a set of frames at a fixed interval, with an optional random
 * start frame and an interval varied by up to 20 percent. Start caches the renderer, first frame
 * and interval, and Update advances the frames.
 */
using UnityEngine;

public class StarAnimator : MonoBehaviour
{
    public Sprite[] animationFrames;
    public float animationSpeed = 0.2f;
    public bool randomStartFrame = true;
    public bool randomSpeed = true;
    
    private SpriteRenderer spriteRenderer;
    private int currentFrame;
    private float timer;
    private float actualSpeed;
    
    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // animationFrames must be assigned before Start runs, since its length is read here.
        if (randomStartFrame && animationFrames.Length > 0)
        {
            currentFrame = Random.Range(0, animationFrames.Length);
            spriteRenderer.sprite = animationFrames[currentFrame];
        }
        
        if (randomSpeed)
        {
            // Add some variation to animation speed
            actualSpeed = animationSpeed * Random.Range(0.8f, 1.2f);
        }
        else
        {
            actualSpeed = animationSpeed;
        }
    }
    
    private void Update()
    {
        // A single frame has nothing to cycle, so Update stops early.
        if (animationFrames == null || animationFrames.Length <= 1 || spriteRenderer == null)
            return;
            
        timer += Time.deltaTime;
        
        if (timer >= actualSpeed)
        {
            // Resetting to zero rather than subtracting drops leftover time, so on slow frames the
            // effective interval runs slightly longer.
            timer = 0;
            currentFrame = (currentFrame + 1) % animationFrames.Length;
            spriteRenderer.sprite = animationFrames[currentFrame];
        }
    }
}
