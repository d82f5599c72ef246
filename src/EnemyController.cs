/*
 * Drives a chasing enemy sprite and its combat state. Each frame Update turns the sprite to match
 * the main camera, sends the NavMeshAgent toward the target at a throttled rate, mirrors the x
 * scale to face the target, holds the agent still while a stun timer runs, and damages the player
 * on a cooldown while the flag set by the trigger callbacks is on. TakeDamage handles incoming
 * hits: it can set the stun timer, start a damage-over-time coroutine and a hit-flash coroutine,
 * and destroys the object once health reaches zero. Start caches the player, agent, camera and
 * renderer that Update and the coroutines read.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.AI;

public class EnemyController : MonoBehaviour
{
    [Header("Target Settings")]
    [SerializeField] private Transform target; 
    [Header("Navigation Settings")]
    [SerializeField] private float updateRate = 0.1f; // Faster updates for snappiness

    [Header("Visual Feedback")]
    [SerializeField] private float hitFlashDuration = 0.1f;
    [SerializeField] private Color hitFlashColor = Color.white;

    [SerializeField] 
    private float attackCoolDown = 1f;

    private PlayerController playerController;
    private NavMeshAgent navMeshAgent;
    private float nextUpdateTime;
    private Camera mainCamera;

    // Components for flash
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Renderer.material gives this renderer its own material instance, so flash and tint changes
    /// affect only this enemy.
    /// </summary>
    private Material material;
    private Color originalColor;
    private static readonly int FlashAmount = Shader.PropertyToID("_FlashAmount");
    private static readonly int FlashColor = Shader.PropertyToID("_FlashColor");
    public float health = 100f;
    /// <summary>
    /// Starts at zero, so the first Update after contact deals damage at once.
    /// </summary>
    private float nextAttackCooldown;

    private bool isAttacking;

    private float stunTimer = 0f;

    /// <summary>
    /// Stored magnitude lets the facing flip set the sign of x scale instead of negating it every
    /// frame.
    /// </summary>
    private float originalScale;

    void Start()
    {
        originalScale = transform.localScale.x;

        // Requires a Player-tagged object carrying a PlayerController; the attack in Update calls
        // into it.
        playerController = GameObject.FindGameObjectWithTag("Player").GetComponent<PlayerController>();

        navMeshAgent = GetComponent<NavMeshAgent>();
        mainCamera = Camera.main;

        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            // Get the shader's Graphic material property
            material = spriteRenderer.material;
            originalColor = spriteRenderer.color;
            // Shader must have "_FlashAmount" and "_FlashColor" properties
            if (material.HasProperty("_FlashColor"))
            {
                // Sets the flash color once and zeroes the flash amount so the sprite starts
                // unflashed.
                material.SetColor(FlashColor, hitFlashColor);
                material.SetFloat(FlashAmount, 0f);
            }
        }

        // Initial settings
        navMeshAgent.updateRotation = false; // Manually handle rotation

        // Auto-find player if not assigned
        if (target == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                target = playerObj.transform;
        }
    }

    void Update()
    {
        // Sprite billboard effect
        if (mainCamera != null)
        {
            // Points the object along the camera's forward and up, keeping the sprite plane
            // parallel to the view.
            transform.LookAt(transform.position + mainCamera.transform.rotation * Vector3.forward, 
                mainCamera.transform.rotation * Vector3.up);
        }
        
        if (target != null && navMeshAgent != null)
        {
            if (Time.time >= nextUpdateTime)
            {
                navMeshAgent.SetDestination(target.position);
                nextUpdateTime = Time.time + updateRate;
            }

            //Flip to face player
            var tempLocalScale = transform.localScale;

            // With originalScale 2, a target to the left gives x scale -2 and one to the right
            // gives 2.
            if(target.position.x < transform.position.x){
                tempLocalScale.x = originalScale*-1f;
            }else{
                tempLocalScale.x = originalScale;
            }

            transform.localScale = tempLocalScale;
        }

        // Stopping only pauses the agent; destinations keep updating, so movement resumes toward
        // the latest one when the timer runs out.
        if(stunTimer > 0f){
            stunTimer -= Time.deltaTime;
            navMeshAgent.isStopped = true;
        } else {
            navMeshAgent.isStopped = false;
        }

        if(isAttacking){
            nextAttackCooldown -= Time.deltaTime;
            // With attackCoolDown 1, the player takes 10 damage immediately and then once per
            // second while the flag stays true.
            if(nextAttackCooldown <= 0f){
                playerController.TakeDamage(10f);
                nextAttackCooldown = attackCoolDown;
            }
        }
    }

    public void TakeDamage(float damageAmount, float stunDuration = 0f, float damageOverTime = 0f)
    {
        // A new stun replaces any remaining time rather than adding to it; zero leaves the current
        // timer alone.
        if(stunDuration > 0f){
            stunTimer = stunDuration;
        }

        if(damageOverTime > 0f){
            // The spread time is fixed at 2 seconds, so damageOverTime 20 deals 10 per second.
            StartCoroutine(ApplyDamageOverTime(damageOverTime,2f));
        }

        health -= damageAmount;
        
        Debug.Log($"Enemy took {damageAmount} damage. Remaining health: {health}");
        
        // Trigger hit flash when taking damage
        if (spriteRenderer != null)
        {
            StartCoroutine(FlashSprite());
        }
        
        // Destroy takes effect at the end of the frame, so coroutines started above still exist
        // until then.
        if (health <= 0)
        {
            Die();
        }
    }

    private IEnumerator ApplyDamageOverTime(float totalDamage, float duration)
    {
        // With 20 damage over 2 seconds at 60 frames per second, each frame removes about 0.17
        // health.
        float damagePerSecond = totalDamage / duration;
        float elapsed = 0f;
        while(elapsed < duration)
        {
            // The red tint is reapplied every frame and only set back to white if the loop
            // finishes without a kill.
            material.color = Color.red;

            health -= damagePerSecond * Time.deltaTime;
            Debug.Log($"Enemy took {damagePerSecond * Time.deltaTime} damage over time. Remaining health: {health}");
            if(health <= 0)
            {
                Die();
                yield break;
            }
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        material.color = Color.white;
    }

    private IEnumerator FlashSprite()
    {
        // If using shader with flash capability
        if (material != null && material.HasProperty("_FlashAmount"))
        {
            // The flash is split evenly: a 0.1 s duration ramps up over 0.05 s and down over 0.05
            // s.
            float halfDuration = hitFlashDuration / 2f;
            float elapsed = 0f;
            
            // Flash in
            while (elapsed < halfDuration)
            {
                elapsed += Time.deltaTime;
                // elapsed can pass halfDuration on the last frame; Mathf.Lerp clamps the fraction
                // to 1.
                float amount = Mathf.Lerp(0f, 1f, elapsed / halfDuration);
                material.SetFloat(FlashAmount, amount);
                yield return null;
            }
            
            // Flash out
            elapsed = 0f;
            while (elapsed < halfDuration)
            {
                elapsed += Time.deltaTime;
                float amount = Mathf.Lerp(1f, 0f, elapsed / halfDuration);
                material.SetFloat(FlashAmount, amount);
                yield return null;
            }
            
            // Forces an exact zero since the last ramp-down frame may not land on it.
            material.SetFloat(FlashAmount, 0f);
        }
        else
        {
            // Simple color override if no special shader
            spriteRenderer.color = hitFlashColor;
            // Fallback for materials without the flash property: tint the whole sprite, then
            // restore the color saved in Start.
            yield return new WaitForSeconds(hitFlashDuration);
            spriteRenderer.color = originalColor;
        }
    }

    void Die()
    {
        Debug.Log("Enemy died.");
        Destroy(gameObject);
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            // Only the Player tag toggles attacking; OnTriggerExit clears the same flag.
            isAttacking = true;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            isAttacking = false;
        }
    }
}
