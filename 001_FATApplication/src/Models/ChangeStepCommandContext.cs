/*
 * Carries a requested wizard step index and a completion callback. IsForward and IsBackward
 * compare Step with the current index, so equal indices count as neither. RaiseCompleted calls
 * Completed only when one is set.
 */
using System;

namespace FAT.Application.Models
{
    public class ChangeStepCommandContext
    {
        public int Step { get; set; }

        public Action<ChangeStepCommandContext> Completed { get; set; }

        public bool Cancel { get; set; }

        public bool IsNext { get; set; }

        public void RaiseCompleted()
        {
            if (Completed != null)
            {
                Completed(this);
            }
        }

        public bool IsForward(int currentStep)
        {
            return Step > currentStep;
        }

        public bool IsBackward(int currentStep)
        {
            return currentStep > Step;
        }
    }
}
