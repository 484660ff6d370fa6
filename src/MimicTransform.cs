using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Queues one-shot transform animations between Minion, Radio and Generator forms; requests are
/// flags that last one frame, and a request that is not allowed in the current state is dropped.
/// </summary>
public class MimicTransform : MonoBehaviour
{
    private Animator animator;

    public bool To_Radio = false;
    public bool To_Generator = false;
    public bool From_Radio_To_Minion = false;
    public bool From_Generator_To_Minion = false;

    /// <summary>
    /// Updated when an animation is queued, not when it plays, so it reports the target form one
    /// frame early.
    /// </summary>
    private string currentState;
    private string lastExecutedAnimation;
    private string initialState = "Minion";

    private Queue<string> animationQueue = new Queue<string>();

    void Start()
    {
        // Animator 컴포넌트를 가져옵니다.
        animator = GetComponent<Animator>();

        if (animator == null)
        {
            Debug.LogError("Animator를 찾을 수 없습니다. Animator 컴포넌트를 추가하세요.");
        }

        // 초기 상태를 설정합니다.
        currentState = initialState;
        lastExecutedAnimation = null;
    }


    void Update()
    {
        // Animator 컴포넌트가 null이면 작업을 중단합니다.
        if (animator == null)
        {
            return;
        }

        // 현재 애니메이션 실행 상태 확인
        if (IsAnimatorPlaying())
        {
            return; // 애니메이션이 실행 중이면 새 애니메이션 실행하지 않음
        }

        // The queue holds at most one entry: it is filled only when empty and emptied on the next
        // free frame.
        if (animationQueue.Count > 0)
        {
            string nextAnimation = animationQueue.Dequeue();
            ExecuteAnimation(nextAnimation);
        }
        else
        {
            // 상태 전환 조건 확인 및 큐에 추가
            if (To_Radio && CanExecuteToRadio())
            {
                animationQueue.Enqueue("To_Radio");
                currentState = "Radio";
                lastExecutedAnimation = "To_Radio";
            }
            else if (To_Generator && CanExecuteToGenerator())
            {
                animationQueue.Enqueue("To_Generator");
                currentState = "Generator";
                lastExecutedAnimation = "To_Generator";
            }
            else if (From_Radio_To_Minion && CanExecuteFromRadioToMinion())
            {
                animationQueue.Enqueue("From_Radio_To_Minion");
                currentState = "Minion";
                lastExecutedAnimation = "From_Radio_To_Minion";
            }
            else if (From_Generator_To_Minion && CanExecuteFromGeneratorToMinion())
            {
                animationQueue.Enqueue("From_Generator_To_Minion");
                currentState = "Minion";
                lastExecutedAnimation = "From_Generator_To_Minion";
            }
        }

        // Boolean 값 초기화
        ResetBooleans();
    }


    private bool CanExecuteToRadio()
    {
        // To Radio는 현재 Minion 상태일 때만 실행
        return currentState == "Minion" &&
               (lastExecutedAnimation == "From_Generator_To_Minion" ||
                lastExecutedAnimation == "From_Radio_To_Minion" ||
                lastExecutedAnimation == null);
    }

    private bool CanExecuteToGenerator()
    {
        // To Generator는 현재 Minion 상태일 때만 실행
        return currentState == "Minion" &&
               (lastExecutedAnimation == "From_Generator_To_Minion" ||
                lastExecutedAnimation == "From_Radio_To_Minion" ||
                lastExecutedAnimation == null);
    }

    private bool CanExecuteFromRadioToMinion()
    {
        // From Radio To Minion은 현재 Radio 상태일 때만 실행
        return currentState == "Radio" && lastExecutedAnimation == "To_Radio";
    }

    private bool CanExecuteFromGeneratorToMinion()
    {
        // From Generator To Minion은 현재 Generator 상태일 때만 실행
        return currentState == "Generator" && lastExecutedAnimation == "To_Generator";
    }



    private void ExecuteAnimation(string animationName)
    {
        // Animator에서 해당 애니메이션 실행
        if (animator != null)
        {
            // Play takes a state name, so each queued string must match a state in layer 0 of the
            // Animator.
            animator.Play(animationName);
        }
        else
        {
            Debug.LogError("Animator가 설정되지 않았습니다.");
        }
    }

    private void ResetBooleans()
    {
        // 모든 Boolean 값을 초기화
        To_Radio = false;
        To_Generator = false;
        From_Radio_To_Minion = false;
        From_Generator_To_Minion = false;
    }

    private bool IsAnimatorPlaying()
    {
        // normalizedTime below 1 means the first loop of the current state has not finished; a
        // looping state counts as finished once it reaches 1.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            // 현재 실행 중인 애니메이션이 마지막으로 실행된 애니메이션인지 확인
            if (animator.GetCurrentAnimatorStateInfo(0).IsName(lastExecutedAnimation))
            {
                return true; // 실행 중
            }
        }
        return false; // 실행 중이지 않음
    }

    // 외부에서 호출할 수 있는 메서드 추가
    public void PlayToRadio()
    {
        To_Radio = true;
    }

    public void PlayToGenerator()
    {
        To_Generator = true;
    }

    public void PlayFromRadioToMinion()
    {
        From_Radio_To_Minion = true;
    }

    public void PlayFromGeneratorToMinion()
    {
        From_Generator_To_Minion = true;
    }

    public string GetCurrentState()
    {
        return currentState;
    }
}
